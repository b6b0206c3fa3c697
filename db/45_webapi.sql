-- The Web API (017 IpcController / WebSendController): the request/response log of the interface,
-- the test devices' results (index and detail rows in 10_quality.sql's tables) and their counts,
-- the pass-station and test-status records, the quality data groups sent to the MOM, and the
-- demo stations OP040 (站序 70), OP540 (站序 71) and OP550 (站序 72) whose test devices post here.
-- Objects other parts may also need are created IF NOT EXISTS.

-- A test device's result carries its operator and scan time.
ALTER TABLE `测量数据合格索引` ADD COLUMN IF NOT EXISTS `操作者工号` varchar(50),
  ADD COLUMN IF NOT EXISTS `扫码时间` varchar(50);

CREATE TABLE IF NOT EXISTS `接口_IOT接口交互日志` (
  `AID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `接口地址` varchar(500), `接口类型` int,
  `请求内容` longtext, `请求时间` varchar(30), `响应时间` varchar(30), `响应内容` longtext
);

-- A product passing a cell/test station (Cell_PassStation).
CREATE TABLE IF NOT EXISTS `测量数据发动机在线状态_电芯` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `发动机号` varchar(100),
  `操作时间` varchar(30), `合格标志` int, `过站类型` int,
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

-- The test status of a product at a station (CheckAllFinish).
CREATE TABLE IF NOT EXISTS `测量数据工位_测试工位状态` (
  `工位号` varchar(50) NOT NULL, `发动机号` varchar(100) NOT NULL, `type` int, `result` int, `msg` varchar(200),
  `更新时间` datetime NOT NULL DEFAULT current_timestamp(), PRIMARY KEY (`工位号`, `发动机号`)
);

-- The quality data group of a product at a station, as the MOM's dataCollectForSfcEx takes it.
CREATE TABLE IF NOT EXISTS `MOM_数据收集组_实时表` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `工件编号` varchar(100),
  `name` varchar(100), `value` varchar(200), `dataType` varchar(20),
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

-- Station alarms (FuntionMesRead.Send_AlarmMsg → MisDataFun.Alarm_Insert2).
CREATE TABLE IF NOT EXISTS `报警工位记录表` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `TagId` int, `工位号` varchar(50), `Text` varchar(200),
  `状态` int, `报警类型` varchar(100), `createTime` varchar(30)
);

DELIMITER //
CREATE PROCEDURE IF NOT EXISTS `报警工位记录表_新增`(IN `TagId` int, IN `工位号` varchar(50), IN `Text` varchar(200),
  IN `状态` int, IN `报警类型` varchar(100), IN `createTime` varchar(30))
BEGIN
  INSERT INTO `报警工位记录表` (`TagId`, `工位号`, `Text`, `状态`, `报警类型`, `createTime`)
  VALUES (`TagId`, `工位号`, `Text`, `状态`, `报警类型`, `createTime`);
END//
CREATE PROCEDURE `接口_IOT接口交互日志_请求记录`(IN `接口地址` varchar(500), IN `接口类型` int,
  IN `请求内容` longtext, IN `请求时间` varchar(30))
BEGIN
  INSERT INTO `接口_IOT接口交互日志` (`接口地址`, `接口类型`, `请求内容`, `请求时间`)
  VALUES (`接口地址`, `接口类型`, `请求内容`, `请求时间`);
  SELECT LAST_INSERT_ID() AS `AID`;
END//
CREATE PROCEDURE `接口_IOT接口交互日志_响应记录`(IN `AID` int, IN `响应时间` varchar(30), IN `响应内容` longtext)
BEGIN
  UPDATE `接口_IOT接口交互日志` l SET l.`响应时间` = `响应时间`, l.`响应内容` = `响应内容` WHERE l.`AID` = `AID`;
END//
CREATE PROCEDURE `测量数据合格索引_增加_测试设备`(IN `EngineID` varchar(100), IN `工位号` varchar(50),
  IN `操作者工号` varchar(50), IN `扫码时间` varchar(50), IN `合格标志` int, OUT `Id_tagCF` int)
BEGIN
  INSERT INTO `测量数据合格索引` (`EngineID`, `工位号`, `操作者工号`, `扫码时间`, `合格标志`)
  VALUES (`EngineID`, `工位号`, `操作者工号`, `扫码时间`, `合格标志`);
  SET `Id_tagCF` = LAST_INSERT_ID();
END//
CREATE PROCEDURE `测量数据合格_增加_测试设备`(IN `Id_tagCF` int, IN `EngineID` varchar(100), IN `TagID` varchar(50),
  IN `TagValue` varchar(200), IN `IsGoodBad` int, IN `工位号` varchar(50), IN `理论值` varchar(50),
  IN `上限值` varchar(50), IN `下限值` varchar(50), IN `测量项目` varchar(100), IN `测量单位` varchar(20))
BEGIN
  INSERT INTO `测量数据合格` (`Id_tagCF`, `EngineID`, `TagID`, `TagValue`, `IsGoodBad`, `工位号`, `理论值`, `上限值`, `下限值`, `测量项目`, `测量单位`)
  VALUES (`Id_tagCF`, `EngineID`, `TagID`, `TagValue`, `IsGoodBad`, `工位号`, `理论值`, `上限值`, `下限值`, `测量项目`, `测量单位`);
END//
-- OK and NG test runs of a product at a station: its index rows by 合格标志.
CREATE PROCEDURE `ALDETOR_测量数据合格_查询测试次数_测试设备`(IN `EngineID` varchar(100), IN `工位号` varchar(50))
BEGIN
  SELECT COALESCE(SUM(i.`合格标志` = 1), 0) AS `OK`, COALESCE(SUM(i.`合格标志` <> 1), 0) AS `NG`
  FROM `测量数据合格索引` i WHERE i.`EngineID` = `EngineID` AND i.`工位号` = `工位号`;
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据发动机在线状态_增加数据_电芯`(IN `发动机号` varchar(100), IN `操作时间` varchar(30),
  IN `合格标志` int, IN `工位号` varchar(50), IN `过站类型` int)
BEGIN
  INSERT INTO `测量数据发动机在线状态_电芯` (`工位号`, `发动机号`, `操作时间`, `合格标志`, `过站类型`)
  VALUES (`工位号`, `发动机号`, `操作时间`, `合格标志`, `过站类型`);
END//
-- Records that the product's tests of this type are done at the station; result 1 when its last
-- result there is OK, else 0 with the reason.
CREATE PROCEDURE IF NOT EXISTS `测量数据工位_测试工位状态_修改`(IN `工位号` varchar(50), IN `发动机号` varchar(100), IN `type` int)
BEGIN
  DECLARE v_ok int;
  SELECT i.`合格标志` INTO v_ok FROM `测量数据合格索引` i
    WHERE i.`EngineID` = `发动机号` AND i.`工位号` = `工位号` ORDER BY i.`Id_tagCF` DESC LIMIT 1;
  REPLACE INTO `测量数据工位_测试工位状态` (`工位号`, `发动机号`, `type`, `result`, `msg`)
  VALUES (`工位号`, `发动机号`, `type`, IF(v_ok = 1, 1, 0),
    CASE WHEN v_ok = 1 THEN CONCAT(`发动机号`, '测试完成')
         WHEN v_ok IS NULL THEN CONCAT(`发动机号`, '在', `工位号`, '无测试数据')
         ELSE CONCAT(`发动机号`, '在', `工位号`, '测试不合格') END);
  SELECT s.`result`, s.`msg` FROM `测量数据工位_测试工位状态` s WHERE s.`工位号` = `工位号` AND s.`发动机号` = `发动机号`;
END//
-- The product's last test result at the station becomes its data group: one row per item.
CREATE PROCEDURE IF NOT EXISTS `MOM_数据收集组_实时表_增加`(IN `工位号` varchar(50), IN `工件编号` varchar(100))
BEGIN
  DELETE r FROM `MOM_数据收集组_实时表` r WHERE r.`工位号` = `工位号` AND r.`工件编号` = `工件编号`;
  INSERT INTO `MOM_数据收集组_实时表` (`工位号`, `工件编号`, `name`, `value`, `dataType`)
  SELECT d.`工位号`, d.`EngineID`, d.`TagID`, d.`TagValue`, IF(d.`TagValue` REGEXP '^-?[0-9]+(\\.[0-9]+)?$', 'NUMBER', 'TEXT')
  FROM `测量数据合格` d
  WHERE d.`工位号` = `工位号` AND d.`EngineID` = `工件编号` AND d.`Id_tagCF` = (SELECT MAX(i.`Id_tagCF`) FROM `测量数据合格索引` i
    WHERE i.`工位号` = `工位号` AND i.`EngineID` = `工件编号`);
END//
-- The quality items of a product at a station for the MOM check-out (name, value, dataType): its
-- data group when one was made (MOM_数据收集组_实时表_增加), else the points of its last save there
-- (position and item; a cell selector position '$n'/'$ALL' is no name part); then its manual
-- tightening values there (测量数据合格_手动拧紧, db/51_plugins_007_009.sql).
CREATE PROCEDURE IF NOT EXISTS `MOM_质量数据_上传_查询`(IN `工位号` varchar(50), IN `发动机号` varchar(100))
BEGIN
  SELECT x.`name`, x.`value`, x.`dataType` FROM (
    SELECT r.`name`, r.`value`, r.`dataType`, 1 AS k, r.`ID` AS s1, 0 AS s2 FROM `MOM_数据收集组_实时表` r
    WHERE r.`工位号` = `工位号` AND r.`工件编号` = `发动机号`
    UNION ALL
    SELECT IF(d.`测量位置` LIKE '$%', d.`测量项目`, CONCAT(IFNULL(d.`测量位置`, ''), IFNULL(d.`测量项目`, ''))), d.`TagValue`,
      IF(d.`TagValue` REGEXP '^-?[0-9]+(\\.[0-9]+)?$', 'NUMBER', 'TEXT'), 2, d.`变量排序`, d.`列位置`
    FROM `测量数据合格` d
    WHERE d.`Id_tagCF` = (SELECT MAX(q.`Id_tagCF`) FROM `测量数据合格索引` q WHERE q.`工位号` = `工位号` AND q.`EngineID` = `发动机号`)
      AND NOT EXISTS (SELECT 1 FROM `MOM_数据收集组_实时表` g WHERE g.`工位号` = `工位号` AND g.`工件编号` = `发动机号`)
    UNION ALL
    SELECT CONCAT('拧紧', t.`拧紧顺序号`, '_', t.`拧紧类型`), t.`TagValue`, 'NUMBER', 3, t.`序号`, 0
    FROM `测量数据合格_手动拧紧` t WHERE t.`工位号` = `工位号` AND t.`EngineID` = `发动机号`
  ) x ORDER BY x.k, x.s1, x.s2;
END//
DELIMITER ;

-- The demo stations with test devices: the code names OP040 and OP540; OP550 is any other one.
INSERT INTO `MES_计划BOM_工位与名称` (`工位号`, `站序`, `工位名称`, `MesServerCode`, `MesDll`) VALUES
  ('OP040', 70, '电芯测试工位', '', ''),
  ('OP540', 71, '测试工位', '', ''),
  ('OP550', 72, '气密测试工位', '', '');
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`)
  SELECT s.`站序` * 1000 + y.`变量类型代码`, y.`TagName`, s.`工位号`, y.`变量类型代码`
  FROM `MES_计划BOM_工位与名称` s JOIN `MES_基本变量变量类型代码` y ON y.`变量类型代码` < 1000 AND y.`变量类型代码` NOT IN (101, 102, 105)
  WHERE s.`站序` BETWEEN 70 AND 79;
-- OP040's test device alarm (TagID 9<站序><nn>).
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`, `测量位置`, `测量项目`) VALUES
  (97001, 'Alarm', 'OP040', 1002, '设备报警', '测试设备故障');
