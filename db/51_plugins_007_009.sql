-- Plug-ins 007, 008 and 009 (issue 13): their demo stations and tags, and the tables and procedures
-- their handlers run. Columns in procedures are always written with their table's alias.
-- Tables and procedures other parts may share are created only if no earlier file has them.

-- The stations: 007 a material check station, 008 a cell station, 009 a manual tightening station
-- (工步属性 0x10: tightening); OP037 another one whose gun reports the torque only.
INSERT INTO `MES_计划BOM_工位与名称` (`工位号`, `站序`, `工位名称`, `工步属性`, `MesServerCode`, `MesDll`) VALUES
  ('OP030', 30, '上料核对工位', 0, '', 'MesServerFunctions007'),
  ('OP033', 33, '电芯工位', 0, '', 'MesServerFunctions008'),
  ('OP036', 36, '手动拧紧工位', 16, '', 'MesServerFunctions009'),
  ('OP037', 37, '手动拧紧工位（扭矩）', 16, '', 'MesServerFunctions009');

-- The signals 007 and 008 read and write by type code: results of the eight slots 114-121 and
-- the eight material/cell codes 200-207.
INSERT INTO `MES_基本变量变量类型代码` (`变量类型`, `TagTypeDataType`, `TagName`, `变量类型代码`, `信号点名称`)
  SELECT v.n, v.t, v.n, v.c, v.n FROM (
    SELECT 'SlotResult1' n, 'Int16' t, 114 c UNION ALL SELECT 'SlotResult2', 'Int16', 115 UNION ALL
    SELECT 'SlotResult3', 'Int16', 116 UNION ALL SELECT 'SlotResult4', 'Int16', 117 UNION ALL
    SELECT 'SlotResult5', 'Int16', 118 UNION ALL SELECT 'SlotResult6', 'Int16', 119 UNION ALL
    SELECT 'SlotResult7', 'Int16', 120 UNION ALL SELECT 'SlotResult8', 'Int16', 121 UNION ALL
    SELECT 'SlotCode1', 'String', 200 UNION ALL SELECT 'SlotCode2', 'String', 201 UNION ALL
    SELECT 'SlotCode3', 'String', 202 UNION ALL SELECT 'SlotCode4', 'String', 203 UNION ALL
    SELECT 'SlotCode5', 'String', 204 UNION ALL SELECT 'SlotCode6', 'String', 205 UNION ALL
    SELECT 'SlotCode7', 'String', 206 UNION ALL SELECT 'SlotCode8', 'String', 207) v
  WHERE NOT EXISTS (SELECT 1 FROM `MES_基本变量变量类型代码` y WHERE y.`变量类型代码` = v.c);

-- Every signal type for the stations, as db/20_line.sql does.
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`)
  SELECT s.`站序` * 1000 + y.`变量类型代码`, y.`TagName`, s.`工位号`, y.`变量类型代码`
  FROM `MES_计划BOM_工位与名称` s JOIN `MES_基本变量变量类型代码` y ON y.`变量类型代码` < 1000 AND y.`变量类型代码` NOT IN (101, 102, 105)
  WHERE s.`工位号` IN ('OP030', 'OP033', 'OP036', 'OP037');
-- OP033: one cell quality group of four (flag, value, upper, lower) for all eight cells ($ALL).
-- OP036: the tightening values, group 1 torque and group 2 angle: 变量排序 0 result, 1 value,
-- 2 max, 3 min; OP037 group 1 only. Alarm tags 9<站序><nn>.
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`, `列位置`, `测量位置`, `测量项目`, `变量特点`, `变量排序`, `理论值`, `上限值`, `下限值`, `测量单位`) VALUES
  (33501, 'CellK_OK', 'OP033', 105, 1, '$ALL', 'K值结果', 0, 0, '', '', '', ''),
  (33502, 'CellK', 'OP033', 105, 1, '$ALL', 'K值', 0, 1, '', '', '', 'mV/h'),
  (33503, 'CellK_Max', 'OP033', 105, 1, '$ALL', 'K值上限', 0, 2, '', '', '', 'mV/h'),
  (33504, 'CellK_Min', 'OP033', 105, 1, '$ALL', 'K值下限', 0, 3, '', '', '', 'mV/h'),
  (36501, 'Tight1_OK', 'OP036', 101, 1, '螺栓', '扭矩结果', 0, 0, '', '', '', ''),
  (36502, 'Tight1', 'OP036', 101, 1, '螺栓', '扭矩', 0, 1, '25', '28', '22', 'Nm'),
  (36503, 'Tight1_Max', 'OP036', 101, 1, '螺栓', '扭矩上限', 0, 2, '', '', '', 'Nm'),
  (36504, 'Tight1_Min', 'OP036', 101, 1, '螺栓', '扭矩下限', 0, 3, '', '', '', 'Nm'),
  (36505, 'Tight2_OK', 'OP036', 101, 2, '螺栓', '角度结果', 0, 0, '', '', '', ''),
  (36506, 'Tight2', 'OP036', 101, 2, '螺栓', '角度', 0, 1, '90', '120', '60', '°'),
  (36507, 'Tight2_Max', 'OP036', 101, 2, '螺栓', '角度上限', 0, 2, '', '', '', '°'),
  (36508, 'Tight2_Min', 'OP036', 101, 2, '螺栓', '角度下限', 0, 3, '', '', '', '°'),
  (37501, 'Tight1_OK', 'OP037', 101, 1, '螺栓', '扭矩结果', 0, 0, '', '', '', ''),
  (37502, 'Tight1', 'OP037', 101, 1, '螺栓', '扭矩', 0, 1, '25', '28', '22', 'Nm'),
  (37503, 'Tight1_Max', 'OP037', 101, 1, '螺栓', '扭矩上限', 0, 2, '', '', '', 'Nm'),
  (37504, 'Tight1_Min', 'OP037', 101, 1, '螺栓', '扭矩下限', 0, 3, '', '', '', 'Nm'),
  (93001, 'Alarm', 'OP030', 1002, 0, '上料', '物料核对报警', 0, 0, '', '', '', ''),
  (93301, 'Alarm', 'OP033', 1002, 0, '电芯', '电芯读码报警', 0, 0, '', '', '', ''),
  (93601, 'Alarm', 'OP036', 1002, 0, '拧紧枪', '拧紧枪报警', 0, 0, '', '', '', '');

-- ---------------------------------------------------------------------------------------------
-- Shared by many handlers: the station operation log, the system log, terminal notices, alarm
-- records, the production plan (PDC) and the product's pass records.
CREATE TABLE IF NOT EXISTS `合力_系统日志` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `日志类型` varchar(20), `日志文本` text,
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

-- ---------------------------------------------------------------------------------------------
-- 007 and 008: per-cell check results and pass records, the cell quality index and its rows.
CREATE TABLE `测量数据合格_电芯` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `发动机号` varchar(100), `操作时间` varchar(30),
  `合格标志` int, `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

DELIMITER //
CREATE PROCEDURE `测量数据合格_增加数据_电芯`(IN `工位号` varchar(50), IN `发动机号` varchar(100), IN `操作时间` varchar(30), IN `合格标志` int)
BEGIN
  INSERT INTO `测量数据合格_电芯` (`工位号`, `发动机号`, `操作时间`, `合格标志`) VALUES (`工位号`, `发动机号`, `操作时间`, `合格标志`);
END//
CREATE PROCEDURE `测量数据合格索引_增加_电芯`(IN `EngineID` varchar(100), IN `TagID_CF` varchar(50),
  IN `EngineType` varchar(100), IN `EngineTypeID` int, IN `工位号` varchar(50), IN `托盘编号` varchar(50),
  IN `合格标志` int, OUT `Id_tagCF` int)
BEGIN
  INSERT INTO `测量数据合格索引` (`EngineID`, `TagID_CF`, `EngineType`, `EngineTypeID`, `工位号`, `托盘编号`, `合格标志`)
  VALUES (`EngineID`, `TagID_CF`, `EngineType`, `EngineTypeID`, `工位号`, `托盘编号`, `合格标志`);
  SET `Id_tagCF` = LAST_INSERT_ID();
END//
CREATE PROCEDURE `测量数据合格_增加_电芯`(IN `Id_tagCF` int, IN `EngineTypeID` int, IN `EngineID` varchar(100),
  IN `TagID` int, IN `TagValue` varchar(200), IN `IsGoodBad` int, IN `测量位置` varchar(100), IN `测量项目` varchar(100),
  IN `工位号` varchar(50), IN `理论值` varchar(50), IN `上限值` varchar(50), IN `下限值` varchar(50),
  IN `测量单位` varchar(20), IN `列位置` int, IN `变量排序` int)
BEGIN
  INSERT INTO `测量数据合格` (`Id_tagCF`, `EngineTypeID`, `EngineID`, `TagID`, `TagValue`, `IsGoodBad`, `测量位置`, `测量项目`,
    `工位号`, `理论值`, `上限值`, `下限值`, `测量单位`, `列位置`, `变量排序`)
  VALUES (`Id_tagCF`, `EngineTypeID`, `EngineID`, `TagID`, `TagValue`, `IsGoodBad`, `测量位置`, `测量项目`,
    `工位号`, `理论值`, `上限值`, `下限值`, `测量单位`, `列位置`, `变量排序`);
END//
DELIMITER ;

-- 007 Db: the sub-line order (the order each sub-line station works on, with its loading counts).
CREATE TABLE `合力_分装线订单` (
  `工位号` varchar(50) NOT NULL PRIMARY KEY, `订单号` varchar(100), `机型代码` int, `机型` varchar(100),
  `变速箱总成号` varchar(100), `计划上料数量` int DEFAULT 0, `已上料数量` int DEFAULT 0, `待上线数量` int DEFAULT 0
);
INSERT INTO `合力_分装线订单` (`工位号`, `订单号`, `机型代码`, `机型`, `变速箱总成号`, `计划上料数量`, `已上料数量`, `待上线数量`) VALUES
  ('OP030', 'DD-030-01', 3, 'HL-A3', 'BSX-0001', 10, 0, 0);
CREATE TABLE `合力_分装线上线记录` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `差速器总成号` varchar(100), `工位号` varchar(50), `订单号` varchar(100),
  `合格标志` int, `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

DELIMITER //
-- Does the PLC's current type (MOBY) match the station's order? 1 match, 2 no match.
CREATE PROCEDURE `平芝_生产上线_判断机型订单是否匹配_分线`(IN `工位号` varchar(50))
BEGIN
  SELECT o.`机型代码`, o.`机型`, o.`变速箱总成号`, o.`订单号`,
    IF(m.`机型代码` = o.`机型代码`, 1, 2) AS `是否匹配`, o.`计划上料数量`, o.`已上料数量`,
    o.`计划上料数量` - o.`已上料数量` AS `待上料数量`,
    IF(m.`机型代码` = o.`机型代码`, '机型与订单匹配', CONCAT('机型', IFNULL(m.`机型代码`, ''), '与订单机型', o.`机型代码`, '不匹配')) AS `msg`
  FROM `合力_分装线订单` o LEFT JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = o.`工位号`
  WHERE o.`工位号` = `工位号`;
END//
CREATE PROCEDURE `合力_生产上线_分线_判断机型订单是否匹配`(IN `工位号` varchar(50))
BEGIN
  SELECT o.`机型代码`, o.`机型`, o.`变速箱总成号`, o.`订单号`,
    IF(m.`机型代码` = o.`机型代码`, '1', '2') AS `是否匹配`, o.`计划上料数量`, o.`已上料数量`,
    o.`计划上料数量` - o.`已上料数量` AS `待上料数量`
  FROM `合力_分装线订单` o LEFT JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = o.`工位号`
  WHERE o.`工位号` = `工位号`;
END//
-- A sub-line unit went on line: recorded, and a good one counts as loaded.
CREATE PROCEDURE `合力_分装线上线完成_扣数`(IN `差速器总成号` varchar(100), IN `工位号` varchar(50), IN `订单号` varchar(100), IN `合格标志` int)
BEGIN
  INSERT INTO `合力_分装线上线记录` (`差速器总成号`, `工位号`, `订单号`, `合格标志`) VALUES (`差速器总成号`, `工位号`, `订单号`, `合格标志`);
  UPDATE `合力_分装线订单` o SET o.`已上料数量` = o.`已上料数量` + 1
  WHERE o.`工位号` = `工位号` AND o.`订单号` = `订单号` AND `合格标志` = 1;
END//
CREATE PROCEDURE `合力_分装线PLC_更新待上线数量`(IN `工位号` varchar(50), IN `待上线数量` int)
BEGIN
  UPDATE `合力_分装线订单` o SET o.`待上线数量` = `待上线数量` WHERE o.`工位号` = `工位号`;
END//
DELIMITER ;

-- 008 Db: hub (OPA90) and axle housing (OP050) interlock.
CREATE TABLE `合力_OPA90_轮毂桥壳匹配` (
  `轮毂机型` int NOT NULL, `桥壳_机型` int NOT NULL, PRIMARY KEY (`轮毂机型`, `桥壳_机型`)
);
INSERT INTO `合力_OPA90_轮毂桥壳匹配` (`轮毂机型`, `桥壳_机型`) VALUES (1, 11), (2, 12);
CREATE TABLE `合力_转线_OPA90_OP050` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `轮毂总成号` varchar(100), `桥壳总成号` varchar(100),
  `已上线` int DEFAULT 0, `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

DELIMITER //
-- 1 allowed, 2 hub and housing types do not match, 3 no order.
CREATE PROCEDURE `合力_OPA90是否允许工作_判断`(IN `轮毂机型` int, IN `轮毂总成号` varchar(100), IN `桥壳_机型` int, IN `订单号` varchar(100))
BEGIN
  SELECT CASE WHEN IFNULL(`订单号`, '') = '' THEN 3
              WHEN EXISTS (SELECT 1 FROM `合力_OPA90_轮毂桥壳匹配` p WHERE p.`轮毂机型` = `轮毂机型` AND p.`桥壳_机型` = `桥壳_机型`) THEN 1
              ELSE 2 END AS `最终结果`,
         CASE WHEN IFNULL(`订单号`, '') = '' THEN '无订单'
              WHEN EXISTS (SELECT 1 FROM `合力_OPA90_轮毂桥壳匹配` p WHERE p.`轮毂机型` = `轮毂机型` AND p.`桥壳_机型` = `桥壳_机型`) THEN CONCAT(`轮毂总成号`, ' 轮毂与桥壳匹配')
              ELSE CONCAT(`轮毂总成号`, ' 轮毂机型', `轮毂机型`, '与桥壳机型', `桥壳_机型`, '不匹配') END AS `最终结果说明`;
END//
CREATE PROCEDURE `合力_转线_OPA90_TO_OP050`(IN `轮毂总成号` varchar(100), IN `桥壳总成号` varchar(100))
BEGIN
  INSERT INTO `合力_转线_OPA90_OP050` (`轮毂总成号`, `桥壳总成号`) VALUES (`轮毂总成号`, `桥壳总成号`);
END//
-- OP050 may work (1) when a hub/housing pair is waiting from OPA90, else 2; the pair is taken.
CREATE PROCEDURE `合力_OP050是否允许工作_判断`()
BEGIN
  DECLARE n int;
  SELECT MIN(t.`序号`) INTO n FROM `合力_转线_OPA90_OP050` t WHERE t.`已上线` = 0;
  UPDATE `合力_转线_OPA90_OP050` t SET t.`已上线` = 1 WHERE t.`序号` = n;
  SELECT IF(n IS NULL, 2, 1) AS `是否允许工作`;
END//
DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- 009: the bolt steps of a tightening station (机型代码 0: every type), their state for the
-- product at the station (临时表), the parts to scan, the tightening results and NG releases.
-- 011 (db/52) gives a group's bolts (序号) and the groups' working order (工作顺序).
CREATE TABLE `电子看板_工位机型_质量数据测量位置` (
  `工位号` varchar(50), `机型代码` int DEFAULT 0, `组号` int, `序号` int DEFAULT 1, `工作顺序` int DEFAULT 0,
  `套筒号` int, `工步属性` int DEFAULT 16
);
INSERT INTO `电子看板_工位机型_质量数据测量位置` (`工位号`, `机型代码`, `组号`, `套筒号`, `工步属性`) VALUES
  ('OP036', 0, 1, 1, 16), ('OP036', 0, 2, 2, 16), ('OP037', 0, 1, 1, 16), ('OP037', 0, 2, 2, 16);
CREATE TABLE `电子看板_工位机型_质量数据测量位置_临时表` (
  `工位号` varchar(50), `组号` int, `工作顺序` int DEFAULT 0, `套筒号` int, `工步属性` int, `是否完成` int DEFAULT 0,
  `合格标志` int DEFAULT 0, `拧紧次数` int DEFAULT 0
);
-- 电子看板_工序内容 and 电子看板_装配零件(_临时表) with their procedures are db/35_mis_base.sql's.
INSERT INTO `电子看板_工序内容` (`工位号`, `机型代码`, `工步号`, `工序内容`) VALUES ('OP036', 0, 1, '按顺序拧紧两颗螺栓');
CREATE TABLE `测量数据合格_手动拧紧` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `EngineTypeID` int, `EngineType` varchar(100), `EngineID` varchar(100),
  `TagValue` varchar(100), `合格标志` int, `工位号` varchar(50), `托盘编号` varchar(50), `TagID` int, `TagID_CF` int,
  `上限值` varchar(50), `下限值` varchar(50), `拧紧顺序号` int, `拧紧类型` int,
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
CREATE TABLE `测量数据合格_拧紧不合格放行记录` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `产品编号` varchar(100),
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

DELIMITER //
-- A new product at the station: its bolt steps, process list and parts start afresh.
CREATE PROCEDURE `电子看板_工位机型_质量数据测量位置_临时表_增加`(IN `工位号` varchar(50))
BEGIN
  DELETE t FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号`;
  INSERT INTO `电子看板_工位机型_质量数据测量位置_临时表` (`工位号`, `组号`, `工作顺序`, `套筒号`, `工步属性`)
  SELECT c.`工位号`, c.`组号`, MIN(c.`工作顺序`), MIN(c.`套筒号`), MIN(c.`工步属性`) FROM `电子看板_工位机型_质量数据测量位置` c
  WHERE c.`工位号` = `工位号` AND (c.`机型代码` = 0 OR c.`机型代码` =
    (SELECT m.`机型代码` FROM `测量数据工位_监控系统_MOBY` m WHERE m.`工位号` = `工位号`))
  GROUP BY c.`工位号`, c.`组号`;
END//
-- The next bolt to tighten (the first unfinished group in working order), whether all are done
-- and whether any ended NG (合格标志 2).
CREATE PROCEDURE `电子看板_工位机型_质量数据测量位置_临时表_查询_完成情况`(IN `工位号` varchar(50), OUT `拧紧序号` int,
  OUT `套筒号` int, OUT `工步属性` int, OUT `是否全部完成` int, OUT `是否存在不合格` int)
BEGIN
  SET `拧紧序号` = 0, `套筒号` = 0, `工步属性` = 0;
  SELECT t.`组号`, t.`套筒号`, t.`工步属性` INTO `拧紧序号`, `套筒号`, `工步属性`
  FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号` AND t.`是否完成` = 0
  ORDER BY t.`工作顺序`, t.`组号` LIMIT 1;
  SELECT IF(SUM(t.`是否完成` = 0) > 0, 0, 1), IF(SUM(t.`合格标志` = 2) > 0, 1, 0) INTO `是否全部完成`, `是否存在不合格`
  FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号`;
  SET `是否全部完成` = IFNULL(`是否全部完成`, 1), `是否存在不合格` = IFNULL(`是否存在不合格`, 0);
END//
CREATE PROCEDURE `电子看板_工位机型_质量数据测量位置_临时表_修改`(IN `工位号` varchar(50), IN `组号` int, IN `合格标志` int, OUT `是否全部完成` int)
BEGIN
  UPDATE `电子看板_工位机型_质量数据测量位置_临时表` t SET t.`是否完成` = 1, t.`合格标志` = `合格标志`,
    t.`拧紧次数` = t.`拧紧次数` + 1 WHERE t.`工位号` = `工位号` AND t.`组号` = `组号`;
  SELECT IF(SUM(t.`是否完成` = 0) > 0, 0, 1) INTO `是否全部完成`
  FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号`;
  SET `是否全部完成` = IFNULL(`是否全部完成`, 1);
END//
CREATE PROCEDURE `电子看板_工位机型_质量数据测量位置_临时表_修改_重新拧紧`(IN `工位号` varchar(50), IN `组号` int)
BEGIN
  UPDATE `电子看板_工位机型_质量数据测量位置_临时表` t SET t.`是否完成` = 0, t.`合格标志` = 0
  WHERE t.`工位号` = `工位号` AND t.`组号` = `组号`;
END//
CREATE PROCEDURE `电子看板_工位机型_质量数据测量位置_临时表_查询_是否重新拧紧弹窗`(IN `工位号` varchar(50))
BEGIN
  SELECT IF(SUM(t.`合格标志` = 2) > 0, 1, 0) AS `isShowAgainWork`
  FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号`;
END//
-- The station's bolt steps for its current product, for the terminal's ShaftPosition screen.
CREATE PROCEDURE `电子看板_工位机型_质量数据测量位置_临时表_查询`(IN `工位号` varchar(50), IN `产品型号代码` int)
BEGIN
  SELECT t.`组号`, t.`套筒号`, t.`工步属性`, t.`是否完成`, t.`合格标志`, t.`拧紧次数`
  FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号` ORDER BY t.`工作顺序`, t.`组号`;
END//
-- The station's bolt groups for a type, in working order.
CREATE PROCEDURE `电子看板_工位机型_质量数据测量位置_查询_工作顺序`(IN `工位号` varchar(50), IN `机型代码` int)
BEGIN
  SELECT c.`组号`, c.`序号`, c.`工作顺序`, c.`套筒号`, c.`工步属性` FROM `电子看板_工位机型_质量数据测量位置` c
  WHERE c.`工位号` = `工位号` AND (c.`机型代码` = 0 OR c.`机型代码` = `机型代码`) ORDER BY c.`工作顺序`, c.`组号`, c.`序号`;
END//
CREATE PROCEDURE `测量数据合格_手动拧紧_增加`(IN `EngineTypeID` int, IN `EngineType` varchar(100), IN `EngineID` varchar(100),
  IN `TagValue` varchar(100), IN `合格标志` int, IN `工位号` varchar(50), IN `托盘编号` varchar(50), IN `TagID` int,
  IN `TagID_CF` int, IN `上限值` varchar(50), IN `下限值` varchar(50), IN `拧紧顺序号` int, IN `拧紧类型` int)
BEGIN
  INSERT INTO `测量数据合格_手动拧紧` (`EngineTypeID`, `EngineType`, `EngineID`, `TagValue`, `合格标志`, `工位号`, `托盘编号`,
    `TagID`, `TagID_CF`, `上限值`, `下限值`, `拧紧顺序号`, `拧紧类型`)
  VALUES (`EngineTypeID`, `EngineType`, `EngineID`, `TagValue`, `合格标志`, `工位号`, `托盘编号`,
    `TagID`, `TagID_CF`, `上限值`, `下限值`, `拧紧顺序号`, `拧紧类型`);
END//
-- The first group clears the product's earlier tightening rows at the station.
CREATE PROCEDURE `测量数据合格索引_分线数据_删除`(IN `EngineID` varchar(100), IN `工位号` varchar(50))
BEGIN
  DELETE q FROM `测量数据合格_手动拧紧` q WHERE q.`EngineID` = `EngineID` AND q.`工位号` = `工位号`;
END//
CREATE PROCEDURE `测量数据合格_拧紧不合格放行记录_新增`(IN `工位号` varchar(50), IN `产品编号` varchar(100))
BEGIN
  INSERT INTO `测量数据合格_拧紧不合格放行记录` (`工位号`, `产品编号`) VALUES (`工位号`, `产品编号`);
END//
-- The parts scanned at the station go to the product's trace (db/35_mis_base.sql's 零部件追溯_增加),
-- here for a product released NG (是否合格 0).
CREATE PROCEDURE `MES_装配数据_零部件追溯_增加_不合格`(IN `工位号` varchar(50), IN `放行方式` int)
BEGIN
  INSERT INTO `MES_装配数据_零部件追溯` (`工位号`, `发动机号`, `订单号`, `发动机型号`, `物料号`, `物料名称`, `物料条码`, `批次号`, `放行方式`, `是否合格`)
  SELECT t.`工位号`, COALESCE(NULLIF(t.`发动机号`, ''), m.`变速器序列号`, ''), IFNULL(m.`订单号`, ''),
    COALESCE(NULLIF(t.`发动机型号`, ''), m.`发动机型号`, ''), t.`物料号`, t.`物料名称`, t.`物料条码`, t.`批次号`, `放行方式`, 0
  FROM `电子看板_装配零件_临时表` t LEFT JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = t.`工位号`
  WHERE t.`工位号` = `工位号` AND t.`扫码状态` = 1 ORDER BY t.`ID`;
END//
DELIMITER ;
