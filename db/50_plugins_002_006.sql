-- Station plug-ins 002 and 006 (FunctionMES with MOM check-in/out): the products of the running
-- orders, the station's part and process lists on the screen, the part trace, the station's cycle
-- records, the glue and cover checks, first articles, alarms, print templates and print records,
-- and the demo stations OP020–OP026. The MOM interface tables and the station log are in 40_mom.sql.
-- In procedures a parameter hides a column of the same name: columns are always written with their
-- table's alias.

-- The products of the running orders: serial (发动机号), its order, type and the code of the box
-- (pallet) it travels in; 标注编号 is the code it was carried over to (转线标注).
CREATE TABLE `生产计划_派工订单_执行列表` (
  `发动机号` varchar(100) NOT NULL PRIMARY KEY, `订单号` varchar(100) DEFAULT '', `产品型号` varchar(100) DEFAULT '',
  `机型代码` int DEFAULT 0, `箱体码` varchar(100) DEFAULT '', `标注编号` varchar(100) DEFAULT '', `转线类型` int DEFAULT 0,
  `创建时间` datetime NOT NULL DEFAULT current_timestamp(), `序号` int NOT NULL AUTO_INCREMENT UNIQUE
);

-- What the screen shows per station and type: the process steps and the parts to fit. A part whose
-- 条码规则 starts a scanned code is that part; 是否MES校验 = it is assembled to the SFC at the MOM.
CREATE TABLE `电子看板_工序内容_临时表` (
  `ID` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `发动机号` varchar(100), `工步` int, `工序内容` varchar(200)
);

-- When the current part arrived at the station (PLC WorkStart = 1).
CREATE TABLE `测量数据工位_托盘到位` (
  `工位号` varchar(50) NOT NULL PRIMARY KEY, `到位时间` datetime NOT NULL
);

-- Glue: the time allowed between a glue scan (物料码值) and the product's save, per station and gun.
CREATE TABLE `工位_涂胶时间差_配置` (
  `工位号` varchar(50) NOT NULL, `checkTpye` int NOT NULL, `最大秒数` int NOT NULL, PRIMARY KEY (`工位号`, `checkTpye`)
);
CREATE TABLE `工位_涂胶时间差` (
  `ID` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `工件编号` varchar(100), `物料码值` varchar(100),
  `checkTpye` int, `扫码时间` datetime, `保存时间` datetime NULL, `时间差` int NULL
);

CREATE TABLE `电子看板_质量数据_首件数据` (
  `ID` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `产品编号` varchar(100),
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

-- Label templates (DefSelect 'True' = the default) and the labels printed.
CREATE TABLE `OL_Repair_Print_Template` (
  `IDG` varchar(50) NOT NULL PRIMARY KEY, `TemplateName` varchar(100), `TemplateContent` text,
  `DefSelect` varchar(10) DEFAULT 'False', `UpdateTime` datetime NOT NULL DEFAULT current_timestamp()
);
CREATE TABLE `工位_打码记录` (
  `ID` int AUTO_INCREMENT PRIMARY KEY, `OpName` varchar(50), `BarCode` varchar(100), `LeftTop` varchar(200),
  `RightTop` varchar(200), `LeftBottom` varchar(200), `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

DELIMITER //
-- The plan row of a product: its order, type and type code; else its row in the product master
-- written at the line start (测量数据工位_监控系统_PDC, db/52_plugins_010_012.sql).
CREATE PROCEDURE `测量数据工位_监控系统_MOBY_查询_PDC`(IN `发动机号` varchar(100))
BEGIN
  SELECT x.`订单号`, x.`产品型号`, x.`机型代码` FROM (
    SELECT p.`订单号`, p.`产品型号`, p.`机型代码`, 1 AS k FROM `生产计划_派工订单_执行列表` p WHERE p.`发动机号` = `发动机号`
    UNION ALL
    SELECT c.`订单号`, c.`产品型号`, c.`机型代码`, 2 FROM `测量数据工位_监控系统_PDC` c WHERE c.`发动机号` = `发动机号`
  ) x ORDER BY x.k LIMIT 1;
END//
-- The product a scanned code names: its serial or the box it travels in.
CREATE PROCEDURE `生产计划_派工订单_执行列表_获取产品信息`(IN `工位号` varchar(50), IN `BarCode` varchar(100))
BEGIN
  SELECT p.`发动机号`, p.`产品型号`, p.`订单号`, p.`机型代码` FROM `生产计划_派工订单_执行列表` p
  WHERE p.`发动机号` = `BarCode` OR (p.`箱体码` <> '' AND p.`箱体码` = `BarCode`) LIMIT 1;
END//
CREATE PROCEDURE `生产计划_派工订单_入站扫码验证`(IN `箱体码` varchar(100), IN `工位号` varchar(50))
BEGIN
  SELECT p.`发动机号` AS `产品码` FROM `生产计划_派工订单_执行列表` p WHERE p.`箱体码` = `箱体码` LIMIT 1;
END//
CREATE PROCEDURE `生产计划_派工订单_转线标注`(IN `工件编号` varchar(100), IN `标注编号` varchar(100), IN `type` int)
BEGIN
  UPDATE `生产计划_派工订单_执行列表` p SET p.`标注编号` = `标注编号`, p.`转线类型` = `type` WHERE p.`发动机号` = `工件编号`;
END//
-- 2 = the product is not checked in at the station: the interface's last call for it did not return 0.
CREATE PROCEDURE `MOM_接口_Moby_执行状态_查询`(IN `产品编号` varchar(100), IN `工位号` varchar(50), IN `接口名称` varchar(100))
BEGIN
  SELECT IF(EXISTS (SELECT 1 FROM `MOM_接口_Moby` m WHERE m.`接口名称` = `接口名称` AND m.`工位号` = `工位号`
    AND m.`发动机号` = `产品编号` AND m.`返回代码` = '0'), 1, 2) AS `result`;
END//
-- Blocked when the product is on the block list for this station or all ('') (工位状态监控MOBY_不允许工作,
-- db/52_plugins_010_012.sql), when its last save at another station was not OK, or when another
-- station let it go NG (是否合格 '2').
CREATE PROCEDURE `工位状态监控MOBY_不允许工作_查询`(IN `发动机号` varchar(100), IN `工位号` varchar(50))
BEGIN
  SELECT (EXISTS (SELECT 1 FROM `工位状态监控MOBY_不允许工作` n WHERE n.`发动机号` = `发动机号`
      AND (n.`工位号` = `工位号` OR n.`工位号` = '') AND n.`不允许工作` <> 0)
    OR IFNULL((SELECT q.`合格标志` <> 1 FROM `测量数据合格索引` q WHERE q.`EngineID` = `发动机号` AND q.`工位号` <> `工位号`
      ORDER BY q.`Id_tagCF` DESC LIMIT 1), 0)
    OR EXISTS (SELECT 1 FROM `测量数据发动机在线状态` z WHERE z.`发动机号` = `发动机号` AND z.`工位号` <> `工位号` AND z.`是否合格` = '2')) + 0
    AS `不允许工作`;
END//
-- The process steps of the station's current product type: the screen's list (电子看板_工序内容) and
-- the plan BOM's (MES_计划BOM_工位工序, db/52_plugins_010_012.sql).
CREATE PROCEDURE `电子看板_工序内容_临时表_增加`(IN `工位号` varchar(50))
BEGIN
  DELETE t FROM `电子看板_工序内容_临时表` t WHERE t.`工位号` = `工位号`;
  INSERT INTO `电子看板_工序内容_临时表` (`工位号`, `发动机号`, `工步`, `工序内容`)
  SELECT c.`工位号`, m.`变速器序列号`, c.`工步号`, c.`工序内容`
  FROM `电子看板_工序内容` c JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = c.`工位号` AND m.`机型代码` = c.`机型代码`
  WHERE c.`工位号` = `工位号`
  UNION ALL
  SELECT b.`工位号`, m.`变速器序列号`, b.`序号`, b.`工序内容`
  FROM `MES_计划BOM_工位工序` b JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = b.`工位号` AND m.`机型代码` = b.`机型代码`
  WHERE b.`工位号` = `工位号`;
END//
-- The first unscanned part whose rule starts the code (isOk 1), else isOk 0. A part that is neither
-- assembled at the MOM nor a batch part is fitted here; a MOM part is fitted by the caller once the
-- MOM has assembled it (…_修改_零件条码); a batch part without MOM assembly is checked by batch
-- (isAllBatchCheck).
CREATE PROCEDURE `电子看板_装配零件_临时表_校验_零件条码`(IN `工位号` varchar(50), IN `条码` varchar(200))
BEGIN
  DECLARE i int DEFAULT NULL;
  SET i = (SELECT t.`ID` FROM `电子看板_装配零件_临时表` t WHERE t.`工位号` = `工位号` AND t.`扫码状态` = 0
    AND t.`条码规则` <> '' AND `条码` LIKE CONCAT(t.`条码规则`, '%') ORDER BY t.`ID` LIMIT 1);
  IF i IS NULL THEN
    SELECT 0 AS `isOk`, 0 AS `ID`, 0 AS `MesCheck`, 0 AS `isAllBatchCheck`, 0 AS `showBox`, 0 AS `isBatch`,
      CONCAT('条码 ', IFNULL(`条码`, ''), ' 不是本工位待装物料') AS `msg`, '' AS `物料条码`, '' AS `批次号`;
  ELSE
    UPDATE `电子看板_装配零件_临时表` t SET t.`物料条码` = `条码`, t.`批次号` = '', t.`扫码状态` = 1, t.`扫码时间` = NOW()
    WHERE t.`ID` = i AND t.`是否MES校验` = 0 AND t.`是否批次` = 0;
    SELECT 1 AS `isOk`, t.`ID`, t.`是否MES校验` AS `MesCheck`, IF(t.`是否批次` = 1 AND t.`是否MES校验` = 0, 1, 0) AS `isAllBatchCheck`,
      0 AS `showBox`, t.`是否批次` AS `isBatch`, CONCAT('物料', t.`物料号`, '扫码成功') AS `msg`, `条码` AS `物料条码`,
      IF(t.`是否批次` = 1, `条码`, '') AS `批次号`
    FROM `电子看板_装配零件_临时表` t WHERE t.`ID` = i;
  END IF;
END//
-- A part of the list fitted (是否清空 0) with its codes, or cleared to be scanned again (1).
CREATE PROCEDURE `电子看板_装配零件_临时表_修改_零件条码`(IN `ID` int, IN `是否清空` int, IN `工位号` varchar(50),
  IN `批次号` varchar(200), IN `物料条码` varchar(200))
BEGIN
  UPDATE `电子看板_装配零件_临时表` t
  SET t.`物料条码` = IF(`是否清空` = 1, '', IFNULL(`物料条码`, '')), t.`批次号` = IF(`是否清空` = 1, '', IFNULL(`批次号`, '')),
    t.`扫码状态` = IF(`是否清空` = 1, 0, 1), t.`扫码时间` = IF(`是否清空` = 1, NULL, NOW())
  WHERE t.`ID` = `ID` AND t.`工位号` = `工位号`;
END//
-- The pallet has arrived at the station: its arrival time is kept and the station's MOBY row stamped.
CREATE PROCEDURE `测量数据工位_监控系统_MOBY_托盘到位`(IN `工位号` varchar(50))
BEGIN
  REPLACE INTO `测量数据工位_托盘到位` (`工位号`, `到位时间`) VALUES (`工位号`, NOW());
  UPDATE `测量数据工位_监控系统_MOBY` m SET m.`更新时间` = NOW() WHERE m.`工位号` = `工位号`;
END//
-- Upper cover: every station's last save of the scanned part must be OK.
CREATE PROCEDURE `测量数据合格_产品数据合格校验`(IN `工位号` varchar(50), IN `产品编号` varchar(100))
BEGIN
  DECLARE n int;
  DECLARE ng varchar(500);
  SELECT COUNT(*), GROUP_CONCAT(IF(q.`合格标志` <> 1, q.`工位号`, NULL)) INTO n, ng
  FROM `测量数据合格索引` q
  WHERE q.`EngineID` = `产品编号` AND q.`Id_tagCF` = (SELECT MAX(r.`Id_tagCF`) FROM `测量数据合格索引` r WHERE r.`EngineID` = q.`EngineID` AND r.`工位号` = q.`工位号`);
  IF n = 0 THEN
    SELECT 2 AS `result`, CONCAT(`产品编号`, ' 无质量数据') AS `msg`;
  ELSEIF ng IS NOT NULL THEN
    SELECT 2 AS `result`, CONCAT(`产品编号`, ' 质量数据不合格：', ng) AS `msg`;
  ELSE
    SELECT 1 AS `result`, '' AS `msg`;
  END IF;
END//
-- A glue scan (是否保存 0) is recorded for the product; at the save (1) the time since the last scan
-- of that gun must be within the station's limit.
CREATE PROCEDURE `工位_涂胶时间差_校验`(IN `工位号` varchar(50), IN `工件编号` varchar(100), IN `物料码值` varchar(100),
  IN `是否保存` int, IN `checkTpye` int)
BEGIN
  DECLARE i int DEFAULT NULL;
  DECLARE d int;
  DECLARE lim int;
  SET lim = IFNULL((SELECT c.`最大秒数` FROM `工位_涂胶时间差_配置` c WHERE c.`工位号` = `工位号` AND c.`checkTpye` = `checkTpye`), 1800);
  IF `是否保存` = 0 THEN
    INSERT INTO `工位_涂胶时间差` (`工位号`, `工件编号`, `物料码值`, `checkTpye`, `扫码时间`) VALUES (`工位号`, `工件编号`, `物料码值`, `checkTpye`, NOW());
    SELECT 1 AS `result`, '' AS `msg`;
  ELSE
    SET i = (SELECT g.`ID` FROM `工位_涂胶时间差` g WHERE g.`工位号` = `工位号` AND g.`工件编号` = `工件编号` AND g.`checkTpye` = `checkTpye`
      ORDER BY g.`ID` DESC LIMIT 1);
    IF i IS NULL THEN
      SELECT 2 AS `result`, CONCAT(`工件编号`, ' 未扫涂胶码') AS `msg`;
    ELSE
      SET d = (SELECT TIMESTAMPDIFF(SECOND, g.`扫码时间`, NOW()) FROM `工位_涂胶时间差` g WHERE g.`ID` = i);
      UPDATE `工位_涂胶时间差` g SET g.`保存时间` = NOW(), g.`时间差` = d WHERE g.`ID` = i;
      SELECT IF(d <= lim, 1, 2) AS `result`, IF(d <= lim, '', CONCAT(`工件编号`, ' 涂胶时间差 ', d, ' 秒超过 ', lim, ' 秒')) AS `msg`;
    END IF;
  END IF;
END//
-- First-piece record: the station's first product of the day is noted once (result 1); another one
-- that day is refused (result 2).
CREATE PROCEDURE `电子看板_质量数据_首件数据_moby_首件数据记录`(IN `工位号` varchar(50), IN `产品编号` varchar(100))
BEGIN
  IF EXISTS (SELECT 1 FROM `电子看板_质量数据_首件数据` f WHERE f.`工位号` = `工位号` AND f.`创建时间` >= CURDATE()) THEN
    SELECT 2 AS `result`, CONCAT('今日首件已记录，', `产品编号`, ' 不是首件') AS `msg`;
  ELSE
    INSERT INTO `电子看板_质量数据_首件数据` (`工位号`, `产品编号`) VALUES (`工位号`, `产品编号`);
    SELECT 1 AS `result`, CONCAT('首件数据记录：', `产品编号`) AS `msg`;
  END IF;
END//
CREATE PROCEDURE `工位_打码记录_增加`(IN `OpName` varchar(50), IN `BarCode` varchar(100), IN `LeftTop` varchar(200),
  IN `RightTop` varchar(200), IN `LeftBottom` varchar(200))
BEGIN
  INSERT INTO `工位_打码记录` (`OpName`, `BarCode`, `LeftTop`, `RightTop`, `LeftBottom`) VALUES (`OpName`, `BarCode`, `LeftTop`, `RightTop`, `LeftBottom`);
END//
CREATE PROCEDURE `工位_打码记录_产品打印记录_查询`(IN `工件编号` varchar(100))
BEGIN
  SELECT r.`LeftTop`, r.`RightTop`, r.`LeftBottom` FROM `工位_打码记录` r WHERE r.`BarCode` = `工件编号` ORDER BY r.`ID` DESC LIMIT 1;
END//
DELIMITER ;

-- Demo stations: OP020/OP021 run plug-in 002, OP025/OP026 plug-in 006; OP021 and OP026 scan the
-- pallet on arrival, OP021 also checks glue and cover (SpecialOp settings in App.config).
INSERT INTO `MES_计划BOM_工位与名称` (`工位号`, `站序`, `工位名称`, `MesServerCode`, `MesDll`) VALUES
  ('OP020', 20, '装配工位', '', 'MesServerFunctions002'), ('OP021', 21, '上盖装配工位', '', 'MesServerFunctions002'),
  ('OP025', 25, 'PACK工位', '', 'MesServerFunctions006'), ('OP026', 26, 'PACK托盘校验工位', '', 'MesServerFunctions006');
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`)
  SELECT s.`站序` * 1000 + y.`变量类型代码`, y.`TagName`, s.`工位号`, y.`变量类型代码`
  FROM `MES_计划BOM_工位与名称` s JOIN `MES_基本变量变量类型代码` y ON y.`变量类型代码` < 1000 AND y.`变量类型代码` NOT IN (101, 102, 105)
  WHERE s.`工位号` IN ('OP020', 'OP021', 'OP025', 'OP026');
-- Their quality items are type 2005: the save (004 Funtion.MesRead) keeps 2005 tags one row each
-- (and 105 tags in groups of four); 101 tags it does not read.
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`, `列位置`, `测量位置`, `测量项目`, `变量特点`, `变量排序`, `理论值`, `上限值`, `下限值`, `测量单位`) VALUES
  (20501, 'QualityData', 'OP020', 2005, 1, '螺栓1', '扭矩', 2, 1, '25.0', '27.0', '23.0', 'Nm'),
  (25501, 'QualityData', 'OP025', 2005, 1, '模组', '电压', 2, 1, '3.70', '3.80', '3.60', 'V'),
  (92001, 'Alarm', 'OP020', 0, 0, '设备报警', '拧紧枪故障', 0, 0, '', '', '', ''),
  (92501, 'Alarm', 'OP025', 0, 0, '设备报警', '模组抓手故障', 0, 0, '', '', '', '');

INSERT INTO `生产计划_派工订单_执行列表` (`发动机号`, `订单号`, `产品型号`, `机型代码`, `箱体码`) VALUES
  ('DEMO-SN-0001', 'DEMO-ORDER-01', 'PACK-DEMO', 1, 'BOX-0001'),
  ('DEMO-SN-0002', 'DEMO-ORDER-01', 'PACK-DEMO', 1, 'BOX-0002');

INSERT INTO `电子看板_工序内容` (`工位号`, `机型代码`, `工步号`, `工序内容`) VALUES
  ('OP020', 1, 1, '装螺栓并拧紧'), ('OP021', 1, 1, '装上盖'), ('OP025', 1, 1, '模组入箱'), ('OP026', 1, 1, '托盘校验');
INSERT INTO `电子看板_装配零件` (`工位号`, `机型代码`, `物料号`, `物料名称`, `条码规则`, `是否MES校验`, `是否批次`) VALUES
  ('OP020', 1, 'BOLT-M8', '螺栓M8', 'M8-', 1, 1),
  ('OP021', 1, 'COVER-01', '上盖', 'P000', 0, 0);

INSERT INTO `工位_涂胶时间差_配置` (`工位号`, `checkTpye`, `最大秒数`) VALUES ('OP021', 1, 1800), ('OP021', 2, 1800);

INSERT INTO `OL_Repair_Print_Template` (`IDG`, `TemplateName`, `TemplateContent`, `DefSelect`) VALUES
  ('T1', 'Label01', '^XA^FO20,20^BQN,2,5^FDQA,@TowCode^FS^FO200,20^A0N,30,30^FD@LeftTop^FS^FO200,60^A0N,30,30^FD@RightTop^FS^FO200,100^A0N,30,30^FD@LeftBottom^FS^XZ', 'True');
