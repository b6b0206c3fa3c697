-- The MOM interfaces (004 CallWebService / ND_Api): address, timeout and credentials per interface,
-- the interface's parameters, which station uses it and whether it is on, the MOM operation and
-- resource of each station, the state of the last call per interface, station and product, the
-- station operation log, the MOM product status names, and the offline serial from the running
-- work order. 工位号 '*' in a station row applies to every station that has no row of its own, and in
-- such a row's operation/resource '*' stands for the station's own name.
-- In procedures a parameter hides a column of the same name: columns are always written with their
-- table's alias.
CREATE TABLE `MOM_基础数据_接口列表` (
  `接口名称` varchar(100) NOT NULL PRIMARY KEY, `接口说明` varchar(200) DEFAULT '',
  `接口类型` varchar(10) DEFAULT '',   -- 进站 / 出站 for the check-in and check-out calls
  `访问地址` varchar(300) NOT NULL, `超时时间` int NOT NULL DEFAULT 10000,
  `授权账号` varchar(100) DEFAULT '', `授权密码` varchar(100) DEFAULT ''
);

CREATE TABLE `MOM_基础数据_接口列表_工位` (
  `接口名称` varchar(100) NOT NULL, `工位号` varchar(50) NOT NULL, `接口状态` varchar(10) NOT NULL DEFAULT '1',
  PRIMARY KEY (`接口名称`, `工位号`)
);

CREATE TABLE `MOM_基础数据_接口参数` (
  `接口名称` varchar(100) NOT NULL, `参数名称` varchar(100) NOT NULL, `默认值` varchar(200) DEFAULT '',
  PRIMARY KEY (`接口名称`, `参数名称`)
);

CREATE TABLE `MOM_基础数据_接口参数_工位代码` (
  `工位号` varchar(50) NOT NULL PRIMARY KEY, `operation` varchar(100) NOT NULL, `resource` varchar(100) NOT NULL
);

-- The last call of an interface for a product at a station (ND_Api.RecordApiLog).
CREATE TABLE `MOM_接口_Moby` (
  `接口名称` varchar(100) NOT NULL, `工位号` varchar(50) NOT NULL, `发动机号` varchar(100) NOT NULL,
  `请求时间` varchar(30), `请求内容` mediumtext, `返回时间` varchar(30), `返回代码` varchar(100),
  `返回内容` mediumtext, `累积用时` varchar(30),
  `更新时间` datetime(6) NOT NULL DEFAULT current_timestamp(6),
  PRIMARY KEY (`接口名称`, `工位号`, `发动机号`)
);

-- MOM status numbers (Status_BO) and their names.
CREATE TABLE `MOM_产品状态转换` (
  `产品状态代码` varchar(20) NOT NULL PRIMARY KEY, `产品状态` varchar(50) NOT NULL
);

CREATE TABLE `日志_工位操作` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `消息类型` varchar(20), `操作类型` varchar(50),
  `内容` text, `创建时间` datetime(3) NOT NULL DEFAULT current_timestamp(3)
);

-- Work orders. 上线工位 '' = the order may start at any station; 上线数量 counts the serials issued.
CREATE TABLE `生产计划_派工订单` (
  `订单号` varchar(100) NOT NULL PRIMARY KEY, `机型代码` int DEFAULT 0, `机型` varchar(100) DEFAULT '',
  `上线工位` varchar(50) DEFAULT '', `产品码前缀` varchar(20) DEFAULT '', `计划数量` int DEFAULT 0,
  `上线数量` int DEFAULT 0, `状态` varchar(10) DEFAULT '计划',   -- 计划 / 执行 / 完成
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

DELIMITER //
-- The station's row, else the '*' row; no row = the interface is not configured for the station.
CREATE PROCEDURE `MOM_基础数据_接口列表_获取接口状态`(IN `接口名称` varchar(100), IN `工位号` varchar(50), IN `EngineID` varchar(100))
BEGIN
  SELECT w.`接口名称`, w.`工位号`, w.`接口状态`
  FROM `MOM_基础数据_接口列表_工位` w JOIN `MOM_基础数据_接口列表` a ON a.`接口名称` = w.`接口名称`
  WHERE w.`接口名称` = `接口名称` AND (w.`工位号` = `工位号` OR w.`工位号` = '*')
  ORDER BY w.`工位号` = '*' LIMIT 1;
END//
CREATE PROCEDURE `MOM_基础数据_接口列表_获取基本参数`(IN `接口名称` varchar(100))
BEGIN
  SELECT a.`接口名称`, a.`访问地址`, a.`超时时间`, a.`授权账号`, a.`授权密码`
  FROM `MOM_基础数据_接口列表` a WHERE a.`接口名称` = `接口名称`;
END//
CREATE PROCEDURE `MOM_基础数据_接口参数_获取基本参数`(IN `接口名称` varchar(100))
BEGIN
  SELECT p.`参数名称`, p.`默认值` FROM `MOM_基础数据_接口参数` p WHERE p.`接口名称` = `接口名称`;
END//
CREATE PROCEDURE `MOM_基础数据_接口参数_获取基本参数_工位代码`(IN `工位号` varchar(50))
BEGIN
  SELECT `工位号` AS `工位号`, REPLACE(c.`operation`, '*', `工位号`) AS `operation`, REPLACE(c.`resource`, '*', `工位号`) AS `resource`
  FROM `MOM_基础数据_接口参数_工位代码` c WHERE c.`工位号` = `工位号` OR c.`工位号` = '*'
  ORDER BY c.`工位号` = '*' LIMIT 1;
END//
-- Writes the call as the last one of the interface for the product at the station.
CREATE PROCEDURE `MOM_接口_Moby_更新`(IN `接口名称` varchar(100), IN `工位号` varchar(50), IN `发动机号` varchar(100),
  IN `请求时间` varchar(30), IN `请求内容` mediumtext, IN `返回时间` varchar(30), IN `返回代码` varchar(100),
  IN `返回内容` mediumtext, IN `累积用时` varchar(30))
BEGIN
  REPLACE INTO `MOM_接口_Moby` (`接口名称`, `工位号`, `发动机号`, `请求时间`, `请求内容`, `返回时间`, `返回代码`, `返回内容`, `累积用时`, `更新时间`)
  VALUES (`接口名称`, `工位号`, IFNULL(`发动机号`, ''), `请求时间`, `请求内容`, `返回时间`, `返回代码`, `返回内容`, `累积用时`, NOW(6));
END//
-- The code of the interface's last call for the product at the station (initCode '0' = done), as
-- long as no successful call of the other kind (check-in vs check-out) came after it.
CREATE PROCEDURE `MOM_接口列表_MOBY_获取接口状态`(IN `接口名称` varchar(100), IN `工位号` varchar(50), IN `工件编号` varchar(100))
BEGIN
  SELECT m.`返回代码` AS `initCode`, m.`返回时间` AS `initTime`
  FROM `MOM_接口_Moby` m JOIN `MOM_基础数据_接口列表` a ON a.`接口名称` = m.`接口名称`
  WHERE m.`接口名称` = `接口名称` AND m.`工位号` = `工位号` AND m.`发动机号` = `工件编号`
    AND NOT EXISTS (SELECT 1 FROM `MOM_接口_Moby` n JOIN `MOM_基础数据_接口列表` b ON b.`接口名称` = n.`接口名称`
      WHERE n.`工位号` = m.`工位号` AND n.`发动机号` = m.`发动机号` AND n.`返回代码` = '0'
        AND b.`接口类型` <> '' AND b.`接口类型` <> a.`接口类型` AND n.`更新时间` > m.`更新时间`);
END//
-- The status name of a MOM Status_BO, and the station whose MOM operation it is (a station of
-- its own name when the '*' row maps it).
CREATE PROCEDURE `MOM_产品状态转换_查询`(IN `产品状态代码` varchar(20), IN `操作编号` varchar(100))
BEGIN
  SELECT z.`产品状态`, IFNULL(
    (SELECT c.`工位号` FROM `MOM_基础数据_接口参数_工位代码` c WHERE c.`工位号` <> '*' AND c.`operation` = `操作编号` LIMIT 1),
    IFNULL((SELECT s.`工位号` FROM `MES_计划BOM_工位与名称` s WHERE s.`工位号` = `操作编号`), '')) AS `工位号`
  FROM `MOM_产品状态转换` z WHERE z.`产品状态代码` = `产品状态代码`;
END//
CREATE PROCEDURE `日志_工位操作_增加`(IN `工位号` varchar(50), IN `消息类型` varchar(20), IN `操作类型` varchar(50), IN `内容` text)
BEGIN
  INSERT INTO `日志_工位操作` (`工位号`, `消息类型`, `操作类型`, `内容`) VALUES (`工位号`, `消息类型`, `操作类型`, `内容`);
END//
-- The next serial of the running order that may start at the station: prefix, time, count.
CREATE PROCEDURE `生产计划_派工订单_获取上线产品码`(IN `工位号` varchar(50))
BEGIN
  DECLARE o varchar(100) DEFAULT NULL;
  SET o = (SELECT p.`订单号` FROM `生产计划_派工订单` p
    WHERE p.`状态` = '执行' AND (p.`上线工位` = '' OR p.`上线工位` = `工位号`) AND p.`上线数量` < p.`计划数量`
    ORDER BY p.`上线工位` = '', p.`创建时间`, p.`订单号` LIMIT 1);
  IF o IS NULL THEN
    SELECT '' AS `变速箱总成号`, 2 AS `isCheckOk`, '未获取到正在执行的生产计划！' AS `msg2`;
  ELSE
    UPDATE `生产计划_派工订单` p SET p.`上线数量` = p.`上线数量` + 1 WHERE p.`订单号` = o;
    SELECT CONCAT(p.`产品码前缀`, DATE_FORMAT(NOW(), '%y%m%d%H%i%s'), LPAD(p.`上线数量`, 4, '0')) AS `变速箱总成号`,
      1 AS `isCheckOk`, '' AS `msg2`, p.`订单号`, p.`机型代码`, p.`机型`
    FROM `生产计划_派工订单` p WHERE p.`订单号` = o;
  END IF;
END//
DELIMITER ;

-- Demo rows: every interface at the MOM stand-in, on for every station; the test station OP019 has
-- every interface switched off.
INSERT INTO `MOM_基础数据_接口列表` (`接口名称`, `接口说明`, `接口类型`, `访问地址`, `超时时间`, `授权账号`, `授权密码`) VALUES
  ('miReleaseSfcWithActivity', '申请模组码/PACK码', '', 'http://127.0.0.1:18090/mom/miReleaseSfcWithActivity', 10000, 'mes', 'mes'),
  ('sfcStart', '进站', '进站', 'http://127.0.0.1:18090/mom/sfcStart', 10000, 'mes', 'mes'),
  ('miFindCustomAndSfcData', '进站', '进站', 'http://127.0.0.1:18090/mom/miFindCustomAndSfcData', 10000, 'mes', 'mes'),
  ('miCheckSFCStatusEx', '进站前卡控', '', 'http://127.0.0.1:18090/mom/miCheckSFCStatusEx', 10000, 'mes', 'mes'),
  ('dataCollectForSfcEx', '出站（有质量数据）', '出站', 'http://127.0.0.1:18090/mom/dataCollectForSfcEx', 10000, 'mes', 'mes'),
  ('dataCollectForMoudleTest', '测试出站', '出站', 'http://127.0.0.1:18090/mom/dataCollectForModuleTest', 10000, 'mes', 'mes'),
  ('sfcComplete', '出站（无质量数据）', '出站', 'http://127.0.0.1:18090/mom/sfcComplete', 10000, 'mes', 'mes'),
  ('miAssmebleAndCollectDataForSfc', '物料装配', '', 'http://127.0.0.1:18090/mom/miAssmebleAndCollectDataForSfc', 10000, 'mes', 'mes'),
  ('miCheckBOMInventory', '批次物料校验', '', 'http://127.0.0.1:18090/mom/miCheckBOMInventory', 10000, 'mes', 'mes'),
  ('miCheckInventoryAttributes', '电芯校验', '', 'http://127.0.0.1:18090/mom/miCheckInventoryAttributes', 10000, 'mes', 'mes'),
  ('cellCustomDCCheck', '电芯K值校验', '', 'http://127.0.0.1:18090/mom/cellCustomDCCheck', 10000, 'mes', 'mes'),
  ('getAllLabelContents', '打印配置', '', 'http://127.0.0.1:18090/mom/getAllLabelContents', 10000, 'mes', 'mes'),
  ('dataCollectForResourceInspectTask', '首件数据上传', '', 'http://127.0.0.1:18090/mom/dataCollectForResourceInspectTask', 10000, 'mes', 'mes'),
  ('getSfcStatusAndOperation', '产品状态查询', '', 'http://127.0.0.1:18090/mom/getSfcStatusAndOperation', 10000, 'mes', 'mes');

INSERT INTO `MOM_基础数据_接口列表_工位` (`接口名称`, `工位号`, `接口状态`)
  SELECT a.`接口名称`, '*', '1' FROM `MOM_基础数据_接口列表` a
  UNION ALL SELECT a.`接口名称`, 'OP019', '0' FROM `MOM_基础数据_接口列表` a;

INSERT INTO `MOM_基础数据_接口参数_工位代码` (`工位号`, `operation`, `resource`) VALUES ('*', '*', '*');

INSERT INTO `MOM_基础数据_接口参数` (`接口名称`, `参数名称`, `默认值`)
  SELECT a.`接口名称`, x.`参数名称`, x.`默认值` FROM `MOM_基础数据_接口列表` a
  JOIN (SELECT 'site' AS `参数名称`, 'DEMO' AS `默认值` UNION ALL SELECT 'user', 'MES' UNION ALL SELECT 'operation', ''
    UNION ALL SELECT 'operationRevision', '#' UNION ALL SELECT 'resource', '') x
  WHERE a.`接口名称` <> 'getSfcStatusAndOperation' OR x.`参数名称` = 'site';
INSERT INTO `MOM_基础数据_接口参数` (`接口名称`, `参数名称`, `默认值`) VALUES
  ('miReleaseSfcWithActivity', 'sfcQty', '1'), ('miReleaseSfcWithActivity', 'activity', 'PR560'),
  ('miReleaseSfcWithActivity', 'modeProcessSFC', 'MODE_NONE'),
  ('miFindCustomAndSfcData', 'masterDataArray', ''), ('miFindCustomAndSfcData', 'activity', 'PR500'),
  ('miFindCustomAndSfcData', 'modeProcessSFC', 'MODE_NONE'),
  ('dataCollectForSfcEx', 'dcGroup', '*'), ('dataCollectForSfcEx', 'dcGroupRevision', '#'),
  ('dataCollectForSfcEx', 'activityId', 'EN_DC'), ('dataCollectForSfcEx', 'modeProcessSfc', 'MODE_COMPLETE_SFC_POST_DC'),
  ('dataCollectForMoudleTest', 'dcGroup', '*'), ('dataCollectForMoudleTest', 'dcGroupRevision', '#'),
  ('dataCollectForMoudleTest', 'activityId', 'EN_DC'), ('dataCollectForMoudleTest', 'modeProcessSfc', 'MODE_COMPLETE_SFC_POST_DC'),
  ('miAssmebleAndCollectDataForSfc', 'activityId', 'EN_ASSY'), ('miAssmebleAndCollectDataForSfc', 'modeProcessSFC', 'MODE_NONE'),
  ('miAssmebleAndCollectDataForSfc', 'partialAssembly', 'false'),
  ('miCheckBOMInventory', 'activity', 'EN_ASSY'), ('miCheckBOMInventory', 'modeCheckOperation', 'true'),
  ('miCheckInventoryAttributes', 'sfc', ''), ('miCheckInventoryAttributes', 'activityId', 'EN_CELL'),
  ('miCheckInventoryAttributes', 'modeCheckInventory', 'MODE_MARK_AND_TIME'),
  ('cellCustomDCCheck', 'dcSequence', 'K1'), ('cellCustomDCCheck', 'Multispec', 'N'),
  ('getAllLabelContents', 'item', 'PACK-DEMO'), ('getAllLabelContents', 'languageCode', 'ZH'),
  ('getAllLabelContents', 'Y', '1'), ('getAllLabelContents', 'activity', 'PRINT'),
  ('dataCollectForResourceInspectTask', 'dcGroup', 'FAI'), ('dataCollectForResourceInspectTask', 'dcGroupRevision', '#'),
  ('dataCollectForResourceInspectTask', 'dcMode', 'FIRST'), ('dataCollectForResourceInspectTask', 'dcSequence', 'A1');

INSERT INTO `MOM_产品状态转换` (`产品状态代码`, `产品状态`) VALUES
  ('401', '新建'), ('402', '排队'), ('403', '活动'), ('404', '保留'), ('405', '完成');

INSERT INTO `生产计划_派工订单` (`订单号`, `机型代码`, `机型`, `上线工位`, `产品码前缀`, `计划数量`, `上线数量`, `状态`) VALUES
  ('DEMO-ORDER-01', 1, 'PACK-DEMO', '', 'P', 9999, 0, '执行');

-- Test stations OP011–OP019 (no plug-in), with a tag of every signal type as in 20_line.sql.
INSERT INTO `MES_计划BOM_工位与名称` (`工位号`, `站序`, `工位名称`, `MesServerCode`, `MesDll`) VALUES
  ('OP011', 11, 'MOM测试工位', '', ''), ('OP012', 12, 'MOM测试工位2', '', ''), ('OP019', 19, 'MOM离线测试工位', '', '');
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`)
  SELECT s.`站序` * 1000 + y.`变量类型代码`, y.`TagName`, s.`工位号`, y.`变量类型代码`
  FROM `MES_计划BOM_工位与名称` s JOIN `MES_基本变量变量类型代码` y ON y.`变量类型代码` < 1000 AND y.`变量类型代码` NOT IN (101, 102, 105)
  WHERE s.`工位号` IN ('OP011', 'OP012', 'OP019');
