-- Plug-ins 010 (two-part static station), 011 (manual tightening, material scan, line start) and
-- 012 (repair offline/online): their stations, tags, and the tables and procedures their handlers run.
-- In procedures a parameter hides a column of the same name: columns are always written with
-- their table's alias. Shared-looking objects are created only if no other file made them.

-- Tag types the plug-ins read that the type table lacks: the two positions' part codes (203/204
-- check-in, 205/206 check-out), position 2's counts (201/202) and the repair online station (118).
INSERT INTO `MES_基本变量变量类型代码` (`变量类型`, `TagTypeDataType`, `TagName`, `变量类型代码`, `信号点名称`)
  SELECT x.`n`, x.`t`, x.`n`, x.`c`, x.`n` FROM (
    SELECT 'ActualCount2' AS `n`, 'Int16' AS `t`, 201 AS `c` UNION ALL SELECT 'ActualCountNg2', 'Int16', 202
    UNION ALL SELECT 'PartCode1In', 'String', 203 UNION ALL SELECT 'PartCode2In', 'String', 204
    UNION ALL SELECT 'PartCode1Out', 'String', 205 UNION ALL SELECT 'PartCode2Out', 'String', 206
    UNION ALL SELECT 'RepairUplineOpNo', 'Int16', 118) x
  WHERE NOT EXISTS (SELECT 1 FROM `MES_基本变量变量类型代码` y WHERE y.`变量类型代码` = x.`c`);

INSERT INTO `MES_计划BOM_工位与名称` (`工位号`, `站序`, `工位名称`, `MesServerCode`, `MesDll`) VALUES
  ('OP041', 41, '静置工位', '', 'MesServerFunctions010'),
  ('OP044', 44, '手动拧紧工位', '', 'MesServerFunctions011'),
  ('OP047', 47, '返修下线工位', '', 'MesServerFunctions012');

INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`)
  SELECT s.`站序` * 1000 + y.`变量类型代码`, y.`TagName`, s.`工位号`, y.`变量类型代码`
  FROM `MES_计划BOM_工位与名称` s JOIN `MES_基本变量变量类型代码` y ON y.`变量类型代码` < 1000 AND y.`变量类型代码` NOT IN (101, 102, 105)
  WHERE s.`工位号` IN ('OP041', 'OP044', 'OP047');
-- OP044's tightening channels: 列位置 = channel, 变量排序 0 result (1 OK), 1 value, 2 upper, 3 lower.
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`, `列位置`, `测量位置`, `测量项目`, `变量排序`, `上限值`, `下限值`, `测量单位`) VALUES
  (44501, 'QualityData', 'OP044', 101, 1, '螺栓', '扭矩结果', 0, '', '', ''),
  (44502, 'QualityData', 'OP044', 101, 1, '螺栓', '扭矩', 1, '12', '8', 'Nm'),
  (44503, 'QualityData', 'OP044', 101, 1, '螺栓', '扭矩上限', 2, '', '', 'Nm'),
  (44504, 'QualityData', 'OP044', 101, 1, '螺栓', '扭矩下限', 3, '', '', 'Nm'),
  (44505, 'QualityData', 'OP044', 101, 2, '螺栓', '角度结果', 0, '', '', ''),
  (44506, 'QualityData', 'OP044', 101, 2, '螺栓', '角度', 1, '90', '30', '°'),
  (44507, 'QualityData', 'OP044', 101, 2, '螺栓', '角度上限', 2, '', '', '°'),
  (44508, 'QualityData', 'OP044', 101, 2, '螺栓', '角度下限', 3, '', '', '°');
-- One alarm tag per station (FuntionMesRead.GetAlarmInit).
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`, `测量位置`, `测量项目`) VALUES
  (94101, 'Alarm', 'OP041', 0, '1', '静置工位急停'),
  (94401, 'Alarm', 'OP044', 0, '1', '拧紧枪故障'),
  (94701, 'Alarm', 'OP047', 0, '1', '返修工位急停');

-- Product master: a product's order, type name and type code (PDC), written at the line start.
CREATE TABLE IF NOT EXISTS `测量数据工位_监控系统_PDC` (
  `发动机号` varchar(100) NOT NULL PRIMARY KEY, `订单号` varchar(100) DEFAULT '', `产品型号` varchar(100) DEFAULT '',
  `机型代码` int DEFAULT 0, `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
-- Products blocked from further work (a station '' blocks it everywhere).
CREATE TABLE IF NOT EXISTS `工位状态监控MOBY_不允许工作` (
  `发动机号` varchar(100) NOT NULL, `工位号` varchar(50) NOT NULL DEFAULT '', `不允许工作` int NOT NULL DEFAULT 1,
  PRIMARY KEY (`发动机号`, `工位号`)
);
-- Check-ins at the static station, one row per part.
CREATE TABLE IF NOT EXISTS `测量数据工位_监控系统_MOBY_静置工位` (
  `工位号` varchar(50) NOT NULL, `发动机号` varchar(100) NOT NULL, `更新时间` datetime NOT NULL DEFAULT current_timestamp(),
  PRIMARY KEY (`工位号`, `发动机号`)
);
-- Box code → pack code at the static station.
CREATE TABLE IF NOT EXISTS `测量数据工位_箱体码与PACK码` (
  `箱体码` varchar(100) NOT NULL PRIMARY KEY, `发动机号` varchar(100) NOT NULL
);
-- Repair-offline products.
CREATE TABLE IF NOT EXISTS `测量数据工位_监控系统_返修_MOBY` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `产品型号代码` int, `发动机型号` varchar(100),
  `发动机号` varchar(100), `托盘号` int, `订单号` varchar(100), `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
-- Station and type: process steps and materials (BOM); the station's lists for its current product.
CREATE TABLE IF NOT EXISTS `MES_计划BOM_工位工序` (
  `工位号` varchar(50) NOT NULL, `机型代码` int NOT NULL, `序号` int NOT NULL, `工序内容` varchar(200) DEFAULT ''
);
CREATE TABLE IF NOT EXISTS `电子看板_工序内容_临时表` (
  `工位号` varchar(50) NOT NULL, `序号` int NOT NULL, `工序内容` varchar(200) DEFAULT ''
);
-- Manual tightening: the steps of a station and type (组号 = step, 套筒号 = socket), the station's
-- steps for its current product (合格标志 0 open, 1 OK, 2 NG), and the values saved per channel.
CREATE TABLE IF NOT EXISTS `电子看板_工位机型_质量数据测量位置` (
  `工位号` varchar(50) NOT NULL, `机型代码` int NOT NULL, `组号` int NOT NULL, `序号` int NOT NULL,
  `工作顺序` int NOT NULL, `套筒号` int DEFAULT 0, `工步属性` int DEFAULT 0
);
CREATE TABLE IF NOT EXISTS `电子看板_工位机型_质量数据测量位置_临时表` (
  `工位号` varchar(50) NOT NULL, `组号` int NOT NULL, `工作顺序` int NOT NULL, `套筒号` int DEFAULT 0,
  `工步属性` int DEFAULT 0, `合格标志` int DEFAULT 0, `拧紧次数` int DEFAULT 0
);
CREATE TABLE IF NOT EXISTS `测量数据合格_手动拧紧` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `EngineTypeID` int, `EngineType` varchar(100), `EngineID` varchar(100),
  `TagValue` varchar(100), `合格标志` int, `工位号` varchar(50), `托盘编号` varchar(50), `TagID` int, `TagID_CF` int,
  `上限值` varchar(50), `下限值` varchar(50), `拧紧顺序号` int, `拧紧类型` int,
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
CREATE TABLE IF NOT EXISTS `MES_持久化变量` (
  `工位号` varchar(50) NOT NULL, `名称` varchar(100) NOT NULL, `值` varchar(200) DEFAULT '',
  PRIMARY KEY (`工位号`, `名称`)
);
CREATE TABLE IF NOT EXISTS `报警工位记录表` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `TagId` int, `工位号` varchar(50), `Text` varchar(200), `状态` int,
  `报警类型` varchar(100), `createTime` varchar(30)
);
CREATE TABLE IF NOT EXISTS `工位_打码记录` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `OpName` varchar(50), `BarCode` varchar(100), `LeftTop` varchar(200),
  `RightTop` varchar(200), `LeftBottom` varchar(200), `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
-- Label templates (ZPL); DefSelect 'True' marks the default one.
CREATE TABLE IF NOT EXISTS `OL_Repair_Print_Template` (
  `IDG` varchar(50) NOT NULL PRIMARY KEY, `TemplateName` varchar(100), `TemplateContent` text,
  `DefSelect` varchar(10) DEFAULT 'False', `UpdateTime` datetime NOT NULL DEFAULT current_timestamp()
);

DELIMITER //
CREATE PROCEDURE IF NOT EXISTS `测量数据工位_监控系统_MOBY_查询_PDC`(IN `发动机号` varchar(100))
BEGIN
  SELECT p.`订单号`, p.`产品型号`, p.`机型代码` FROM `测量数据工位_监控系统_PDC` p WHERE p.`发动机号` = `发动机号`;
END//
CREATE PROCEDURE IF NOT EXISTS `工位状态监控MOBY_不允许工作_查询`(IN `发动机号` varchar(100), IN `工位号` varchar(50))
BEGIN
  SELECT MAX(n.`不允许工作`) AS `不允许工作` FROM `工位状态监控MOBY_不允许工作` n
  WHERE n.`发动机号` = `发动机号` AND (n.`工位号` = `工位号` OR n.`工位号` = '') HAVING COUNT(*) > 0;
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据工位_监控系统_MOBY_静置工位_增加`(IN `工位号` varchar(50), IN `发动机号` varchar(100))
BEGIN
  REPLACE INTO `测量数据工位_监控系统_MOBY_静置工位` (`工位号`, `发动机号`) VALUES (`工位号`, `发动机号`);
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据发动机在线状态_增加数据_JZ`(IN `工位号` varchar(50), IN `发动机号` varchar(100), IN `是否合格` varchar(10))
BEGIN
  INSERT INTO `测量数据发动机在线状态` (`工位号`, `发动机号`, `是否合格`) VALUES (`工位号`, `发动机号`, `是否合格`);
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据发动机在线状态_增加数据_FX`(IN `工位号` varchar(50), IN `上线工位号` varchar(50), IN `发动机号` varchar(100), IN `是否合格` varchar(10))
BEGIN
  INSERT INTO `测量数据发动机在线状态` (`工位号`, `发动机号`, `上线工位号`, `是否合格`) VALUES (`工位号`, `发动机号`, IFNULL(`上线工位号`, ''), `是否合格`);
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据工位_静止工位获取PAC_通过箱体码`(IN `工位号` varchar(50), IN `箱体码` varchar(100))
BEGIN
  SELECT b.`发动机号` FROM `测量数据工位_箱体码与PACK码` b WHERE b.`箱体码` = `箱体码`;
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据工位_监控系统_MOBY_托盘到位`(IN `工位号` varchar(50))
BEGIN
  UPDATE `测量数据工位_监控系统_MOBY` m SET m.`更新时间` = NOW() WHERE m.`工位号` = `工位号`;
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据工位_监控系统_返修_MOBY_增加`(IN `工位号` varchar(50), IN `产品型号代码` int, IN `发动机型号` varchar(100),
  IN `发动机号` varchar(100), IN `托盘号` int, IN `订单号` varchar(100))
BEGIN
  INSERT INTO `测量数据工位_监控系统_返修_MOBY` (`工位号`, `产品型号代码`, `发动机型号`, `发动机号`, `托盘号`, `订单号`)
  VALUES (`工位号`, `产品型号代码`, `发动机型号`, `发动机号`, `托盘号`, `订单号`);
END//
-- Line start: the MES product (_MES) is what the station now holds and the product master row.
CREATE PROCEDURE IF NOT EXISTS `测量数据工位_监控系统_MOBY_线首_增加`(IN `工位号` varchar(50), IN `产品型号代码` int, IN `产品型号代码_MES` int,
  IN `发动机型号` varchar(100), IN `发动机型号_MES` varchar(100), IN `发动机号` varchar(100), IN `发动机号_MES` varchar(100),
  IN `订单号` varchar(100), IN `订单号_MES` varchar(100), IN `托盘号` int)
BEGIN
  REPLACE INTO `测量数据工位_监控系统_MOBY` (`工位号`, `订单号`, `机型代码`, `发动机型号`, `变速器序列号`, `托盘号`)
  VALUES (`工位号`, IFNULL(`订单号_MES`, ''), IFNULL(`产品型号代码_MES`, 0), IFNULL(`发动机型号_MES`, ''), IFNULL(`发动机号_MES`, ''), IFNULL(`托盘号`, 0));
  REPLACE INTO `测量数据工位_监控系统_PDC` (`发动机号`, `订单号`, `产品型号`, `机型代码`)
  VALUES (IFNULL(`发动机号_MES`, ''), IFNULL(`订单号_MES`, ''), IFNULL(`发动机型号_MES`, ''), IFNULL(`产品型号代码_MES`, 0));
END//
-- A serial's order and type: the executing order whose serial prefix it carries, else the first
-- executing order (生产计划_派工订单 comes with db/40_mom.sql).
CREATE PROCEDURE IF NOT EXISTS `生产计划_派工订单_Pack上线信息查询`(IN `Pack码` varchar(100))
BEGIN
  SELECT p.`机型代码`, p.`机型`, p.`订单号` FROM `生产计划_派工订单` p
  WHERE p.`状态` = '执行' AND `Pack码` <> ''
  ORDER BY (p.`产品码前缀` <> '' AND `Pack码` LIKE CONCAT(p.`产品码前缀`, '%')) DESC, p.`创建时间`, p.`订单号` LIMIT 1;
END//
CREATE PROCEDURE IF NOT EXISTS `MES_持久化变量_读取`(IN `工位号` varchar(50), IN `名称` varchar(100))
BEGIN
  SELECT v.`值` FROM `MES_持久化变量` v WHERE v.`工位号` = `工位号` AND v.`名称` = `名称`;
END//
CREATE PROCEDURE IF NOT EXISTS `电子看板_工序内容_临时表_增加`(IN `工位号` varchar(50))
BEGIN
  DELETE t FROM `电子看板_工序内容_临时表` t WHERE t.`工位号` = `工位号`;
  INSERT INTO `电子看板_工序内容_临时表` (`工位号`, `序号`, `工序内容`)
  SELECT b.`工位号`, b.`序号`, b.`工序内容` FROM `MES_计划BOM_工位工序` b JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = b.`工位号` AND m.`机型代码` = b.`机型代码`
  WHERE b.`工位号` = `工位号`;
END//
-- The station's batch materials still to be verified (电子看板_装配零件_临时表 is db/35_mis_base.sql's).
CREATE PROCEDURE IF NOT EXISTS `电子看板_装配零件_临时表_校验_获取批追列表`(IN `工位号` varchar(50))
BEGIN
  SELECT t.`物料号`, t.`ID` FROM `电子看板_装配零件_临时表` t WHERE t.`工位号` = `工位号` AND t.`是否批次` = 1 AND t.`扫码状态` = 0;
END//
CREATE PROCEDURE IF NOT EXISTS `电子看板_工位机型_质量数据测量位置_临时表_增加`(IN `工位号` varchar(50))
BEGIN
  DELETE t FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号`;
  INSERT INTO `电子看板_工位机型_质量数据测量位置_临时表` (`工位号`, `组号`, `工作顺序`, `套筒号`, `工步属性`)
  SELECT b.`工位号`, b.`组号`, MIN(b.`工作顺序`), MIN(b.`套筒号`), MIN(b.`工步属性`)
  FROM `电子看板_工位机型_质量数据测量位置` b JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = b.`工位号` AND m.`机型代码` = b.`机型代码`
  WHERE b.`工位号` = `工位号` GROUP BY b.`工位号`, b.`组号`;
END//
-- The first open step (by work order); all done when none is open; NG when a step is NG.
CREATE PROCEDURE IF NOT EXISTS `电子看板_工位机型_质量数据测量位置_临时表_查询_完成情况`(IN `工位号` varchar(50), OUT `拧紧序号` int,
  OUT `套筒号` int, OUT `工步属性` int, OUT `是否全部完成` int, OUT `是否存在不合格` int)
BEGIN
  SET `拧紧序号` = 0, `套筒号` = 0, `工步属性` = 0;
  SELECT t.`组号`, t.`套筒号`, t.`工步属性` INTO `拧紧序号`, `套筒号`, `工步属性` FROM `电子看板_工位机型_质量数据测量位置_临时表` t
  WHERE t.`工位号` = `工位号` AND t.`合格标志` = 0 ORDER BY t.`工作顺序`, t.`组号` LIMIT 1;
  SET `是否全部完成` = IF(`拧紧序号` = 0, 1, 0);
  SET `是否存在不合格` = IF(EXISTS (SELECT 1 FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号` AND t.`合格标志` = 2), 1, 0);
END//
CREATE PROCEDURE IF NOT EXISTS `电子看板_工位机型_质量数据测量位置_临时表_修改`(IN `工位号` varchar(50), IN `组号` int, IN `合格标志` int, OUT `是否全部完成` int)
BEGIN
  UPDATE `电子看板_工位机型_质量数据测量位置_临时表` t SET t.`合格标志` = `合格标志`, t.`拧紧次数` = t.`拧紧次数` + 1
  WHERE t.`工位号` = `工位号` AND t.`组号` = `组号`;
  SET `是否全部完成` = IF(EXISTS (SELECT 1 FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号` AND t.`合格标志` = 0), 0, 1);
END//
CREATE PROCEDURE IF NOT EXISTS `电子看板_工位机型_质量数据测量位置_临时表_修改_重新拧紧`(IN `工位号` varchar(50), IN `组号` int)
BEGIN
  UPDATE `电子看板_工位机型_质量数据测量位置_临时表` t SET t.`合格标志` = 0 WHERE t.`工位号` = `工位号` AND t.`组号` = `组号`;
END//
-- The rework popup shows when a step is NG.
CREATE PROCEDURE IF NOT EXISTS `电子看板_工位机型_质量数据测量位置_临时表_查询_是否重新拧紧弹窗`(IN `工位号` varchar(50))
BEGIN
  SELECT IF(EXISTS (SELECT 1 FROM `电子看板_工位机型_质量数据测量位置_临时表` t WHERE t.`工位号` = `工位号` AND t.`合格标志` = 2), 1, 0) AS `isShowAgainWork`;
END//
CREATE PROCEDURE IF NOT EXISTS `电子看板_工位机型_质量数据测量位置_查询_工作顺序`(IN `工位号` varchar(50), IN `机型代码` int)
BEGIN
  SELECT b.`组号`, b.`序号`, b.`工作顺序` FROM `电子看板_工位机型_质量数据测量位置` b
  WHERE b.`工位号` = `工位号` AND b.`机型代码` = `机型代码` ORDER BY b.`工作顺序`, b.`序号`;
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据合格索引_分线数据_删除`(IN `EngineID` varchar(100), IN `工位号` varchar(50))
BEGIN
  DELETE t FROM `测量数据合格_手动拧紧` t WHERE t.`EngineID` = `EngineID` AND t.`工位号` = `工位号`;
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据合格_手动拧紧_增加`(IN `EngineTypeID` int, IN `EngineType` varchar(100), IN `EngineID` varchar(100),
  IN `TagValue` varchar(100), IN `合格标志` int, IN `工位号` varchar(50), IN `托盘编号` varchar(50), IN `TagID` int, IN `TagID_CF` int,
  IN `上限值` varchar(50), IN `下限值` varchar(50), IN `拧紧顺序号` int, IN `拧紧类型` int)
BEGIN
  INSERT INTO `测量数据合格_手动拧紧` (`EngineTypeID`, `EngineType`, `EngineID`, `TagValue`, `合格标志`, `工位号`, `托盘编号`, `TagID`, `TagID_CF`, `上限值`, `下限值`, `拧紧顺序号`, `拧紧类型`)
  VALUES (`EngineTypeID`, `EngineType`, `EngineID`, `TagValue`, `合格标志`, `工位号`, `托盘编号`, `TagID`, `TagID_CF`, `上限值`, `下限值`, `拧紧顺序号`, `拧紧类型`);
END//
CREATE PROCEDURE IF NOT EXISTS `报警工位记录表_新增`(IN `TagId` int, IN `工位号` varchar(50), IN `Text` varchar(200), IN `状态` int,
  IN `报警类型` varchar(100), IN `createTime` varchar(30))
BEGIN
  INSERT INTO `报警工位记录表` (`TagId`, `工位号`, `Text`, `状态`, `报警类型`, `createTime`) VALUES (`TagId`, `工位号`, `Text`, `状态`, `报警类型`, `createTime`);
END//
CREATE PROCEDURE IF NOT EXISTS `工位_打码记录_增加`(IN `OpName` varchar(50), IN `BarCode` varchar(100), IN `LeftTop` varchar(200),
  IN `RightTop` varchar(200), IN `LeftBottom` varchar(200))
BEGIN
  INSERT INTO `工位_打码记录` (`OpName`, `BarCode`, `LeftTop`, `RightTop`, `LeftBottom`) VALUES (`OpName`, `BarCode`, `LeftTop`, `RightTop`, `LeftBottom`);
END//
-- Check-in state of a product at a station for a MOM interface (MOM_接口_Moby from db/40_mom.sql):
-- result 1 when its last call there succeeded, 2 when not checked in.
CREATE PROCEDURE IF NOT EXISTS `MOM_接口_Moby_执行状态_查询`(IN `产品编号` varchar(100), IN `工位号` varchar(50), IN `接口名称` varchar(100))
BEGIN
  SELECT IF(EXISTS (SELECT 1 FROM `MOM_接口_Moby` m WHERE m.`发动机号` = `产品编号` AND m.`工位号` = `工位号`
    AND m.`接口名称` = `接口名称` AND m.`返回代码` = '0'), 1, 2) AS `result`;
END//
-- The quality items of a product at a station for the check-out: its manual tightening values.
CREATE PROCEDURE IF NOT EXISTS `MOM_质量数据_上传_查询`(IN `工位号` varchar(50), IN `发动机号` varchar(100))
BEGIN
  SELECT CONCAT('T', t.`拧紧顺序号`, '_', t.`拧紧类型`) AS `name`, t.`TagValue` AS `value`, 'NUMBER' AS `dataType`
  FROM `测量数据合格_手动拧紧` t WHERE t.`工位号` = `工位号` AND t.`EngineID` = `发动机号` ORDER BY t.`序号`;
END//
DELIMITER ;

-- Demo rows: types 1 and 2 at OP044 have two bolt steps and one material (prefix 'M44-', assembled
-- at the MOM; type 2 also gets a label); OP044 issues serials itself; a box code and a blocked part
-- for OP041; the default label template.
INSERT INTO `MES_计划BOM_工位工序` (`工位号`, `机型代码`, `序号`, `工序内容`) VALUES
  ('OP044', 1, 1, '装配盖板'), ('OP044', 1, 2, '拧紧盖板螺栓'), ('OP044', 2, 1, '装配盖板'), ('OP044', 2, 2, '拧紧盖板螺栓');
INSERT INTO `电子看板_装配零件` (`工位号`, `机型代码`, `物料号`, `物料名称`, `条码规则`, `是否MES校验`, `是否批次`) VALUES
  ('OP044', 1, 'M44', '盖板', 'M44-', 1, 0), ('OP044', 2, 'M44', '盖板', 'M44-', 1, 0);
INSERT INTO `电子看板_工位机型_质量数据测量位置` (`工位号`, `机型代码`, `组号`, `序号`, `工作顺序`, `套筒号`, `工步属性`) VALUES
  ('OP044', 1, 1, 1, 1, 1, 0), ('OP044', 1, 2, 1, 2, 2, 0), ('OP044', 2, 1, 1, 1, 1, 0), ('OP044', 2, 2, 1, 2, 2, 0);
INSERT INTO `工位状态监控MOBY_不允许工作` (`发动机号`, `工位号`, `不允许工作`) VALUES ('BLOCK-041-01', '', 1);
INSERT INTO `MES_持久化变量` (`工位号`, `名称`, `值`) VALUES ('OP044', '自动申请条码', '1');
INSERT INTO `测量数据工位_箱体码与PACK码` (`箱体码`, `发动机号`) VALUES ('BOX-041-01', 'PACK-041-01');
INSERT INTO `OL_Repair_Print_Template` (`IDG`, `TemplateName`, `TemplateContent`, `DefSelect`) VALUES
  ('T1', '默认', '^XA^FO20,20^BQN,2,4^FDQA,@TowCode^FS^FO200,20^A0N,30,30^FD@LeftTop^FS^FO200,60^A0N,30,30^FD@RightTop^FS^FO200,100^A0N,30,30^FD@LeftBottom^FS^XZ', 'True');
-- OP044's own executing order of type 2 (labelled); MOM serials carry its prefix. 生产计划_派工订单
-- comes with db/40_mom.sql: the row goes in only when that table is there.
DELIMITER //
BEGIN NOT ATOMIC
  IF EXISTS (SELECT 1 FROM information_schema.TABLES t WHERE t.TABLE_SCHEMA = DATABASE() AND t.TABLE_NAME = '生产计划_派工订单') THEN
    INSERT INTO `生产计划_派工订单` (`订单号`, `机型代码`, `机型`, `上线工位`, `产品码前缀`, `计划数量`, `上线数量`, `状态`) VALUES
      ('DEMO-ORDER-44', 2, 'PACK-DEMO2', 'OP044', 'MOM', 9999, 0, '执行');
  END IF;
END//
DELIMITER ;
