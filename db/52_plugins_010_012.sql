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

-- OP044 is a tightening station (工步属性 0x10), so 011 hands out its bolt groups.
INSERT INTO `MES_计划BOM_工位与名称` (`工位号`, `站序`, `工位名称`, `工步属性`, `MesServerCode`, `MesDll`) VALUES
  ('OP041', 41, '静置工位', 0, '', 'MesServerFunctions010'),
  ('OP044', 44, '手动拧紧工位', 16, '', 'MesServerFunctions011'),
  ('OP047', 47, '返修下线工位', 0, '', 'MesServerFunctions012');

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
-- Manual tightening (steps, the station's steps for its product, the values saved per channel):
-- tables and procedures are db/51_plugins_007_009.sql's.
CREATE TABLE IF NOT EXISTS `MES_持久化变量` (
  `工位号` varchar(50) NOT NULL, `名称` varchar(100) NOT NULL, `值` varchar(200) DEFAULT '',
  PRIMARY KEY (`工位号`, `名称`)
);

DELIMITER //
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
-- The station's batch materials still to be verified (电子看板_装配零件_临时表 is db/35_mis_base.sql's).
CREATE PROCEDURE IF NOT EXISTS `电子看板_装配零件_临时表_校验_获取批追列表`(IN `工位号` varchar(50))
BEGIN
  SELECT t.`物料号`, t.`ID` FROM `电子看板_装配零件_临时表` t WHERE t.`工位号` = `工位号` AND t.`是否批次` = 1 AND t.`扫码状态` = 0;
END//
DELIMITER ;

-- Demo rows: types 1 and 2 at OP044 have two bolt steps and one material (prefix 'M44-', assembled
-- at the MOM; type 2 also gets a label); OP044 issues serials itself; a box code and a blocked part
-- for OP041 (the default label template is db/50_plugins_002_006.sql's).
INSERT INTO `MES_计划BOM_工位工序` (`工位号`, `机型代码`, `序号`, `工序内容`) VALUES
  ('OP044', 1, 1, '装配盖板'), ('OP044', 1, 2, '拧紧盖板螺栓'), ('OP044', 2, 1, '装配盖板'), ('OP044', 2, 2, '拧紧盖板螺栓');
INSERT INTO `电子看板_装配零件` (`工位号`, `机型代码`, `物料号`, `物料名称`, `条码规则`, `是否MES校验`, `是否批次`) VALUES
  ('OP044', 1, 'M44', '盖板', 'M44-', 1, 0), ('OP044', 2, 'M44', '盖板', 'M44-', 1, 0);
INSERT INTO `电子看板_工位机型_质量数据测量位置` (`工位号`, `机型代码`, `组号`, `序号`, `工作顺序`, `套筒号`, `工步属性`) VALUES
  ('OP044', 1, 1, 1, 1, 1, 0), ('OP044', 1, 2, 1, 2, 2, 0), ('OP044', 2, 1, 1, 1, 1, 0), ('OP044', 2, 2, 1, 2, 2, 0);
INSERT INTO `工位状态监控MOBY_不允许工作` (`发动机号`, `工位号`, `不允许工作`) VALUES ('BLOCK-041-01', '', 1);
INSERT INTO `MES_持久化变量` (`工位号`, `名称`, `值`) VALUES ('OP044', '自动申请条码', '1');
INSERT INTO `测量数据工位_箱体码与PACK码` (`箱体码`, `发动机号`) VALUES ('BOX-041-01', 'PACK-041-01');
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
