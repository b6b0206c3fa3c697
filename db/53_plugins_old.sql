-- Plug-ins 003, 005, 013, 014 and 015 (the older generation): their stations (站序 50–69) with
-- the repair/main-line pairing (返修工位号), the gearbox recipe tag types, and the tables and
-- procedures their handlers run through bizFacade.BaseDataSystemMES and MisDataFun.
-- Tables and procedures other plug-ins may share are created only if no earlier file made them.
-- In procedures a parameter hides a column of the same name: columns always carry their alias.

-- Gearbox power take-off recipe signals (005 writes them on a serial scan, clears them on WorkStart).
INSERT INTO `MES_基本变量变量类型代码` (`变量类型`, `TagTypeDataType`, `TagName`, `变量类型代码`, `信号点名称`)
  SELECT v.n, v.d, v.n, v.c, v.n FROM (
    SELECT 'PTOpenairCase' n, 'Int16' d, 115 c UNION ALL SELECT 'PTOilPump', 'Int16', 118
    UNION ALL SELECT 'PTBypassValve', 'Int16', 119 UNION ALL SELECT 'PTIAMParameter', 'Int16', 120
    UNION ALL SELECT 'PTOncoMachine', 'String', 121) v
  WHERE NOT EXISTS (SELECT 1 FROM `MES_基本变量变量类型代码` y WHERE y.`变量类型代码` = v.c);

-- Stations: each sub-line/line-entry station names its paired main-line station in 返修工位号.
INSERT INTO `MES_计划BOM_工位与名称` (`工位号`, `站序`, `工位名称`, `返修工位号`, `MesServerCode`, `MesDll`) VALUES
  ('OP050', 50, '分线匹配工位', 'OP051', '', 'MesServerFunctions003'),
  ('OP051', 51, '主线匹配工位', '', '', 'MesServerFunctions003'),
  ('OP053', 53, '变速器上线工位', 'OP054', '', 'MesServerFunctions005'),
  ('OP054', 54, '变速器主线工位', '', '', 'MesServerFunctions005'),
  ('OP056', 56, '分线装配匹配工位', 'OP057', '', 'MesServerFunctions013'),
  ('OP057', 57, '主线装配工位', '', '', 'MesServerFunctions013'),
  ('OP059', 59, '变速器总线上线工位', 'OP060', '', 'MesServerFunctions014'),
  ('OP060', 60, '变速器总线主线工位', '', '', 'MesServerFunctions014'),
  ('OP062', 62, '单工位装配', '', '', 'MesServerFunctions015');

INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`)
  SELECT s.`站序` * 1000 + y.`变量类型代码`, y.`TagName`, s.`工位号`, y.`变量类型代码`
  FROM `MES_计划BOM_工位与名称` s JOIN `MES_基本变量变量类型代码` y ON y.`变量类型代码` < 1000 AND y.`变量类型代码` NOT IN (101, 102, 105)
  WHERE s.`站序` BETWEEN 50 AND 69;
-- The recipe block of the gearbox line-entry stations (PLCRcipeCurrent's default address), and a
-- quality group of the single station (type 105, by four: OK/NG, value, upper, lower limit).
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`, `TagAdr`) VALUES
  (53500, 'Recipe', 'OP053', 0, 'DB411.10'),
  (59500, 'Recipe', 'OP059', 0, 'DB411.10');
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`, `列位置`, `测量位置`, `测量项目`, `变量特点`, `变量排序`, `理论值`, `上限值`, `下限值`, `测量单位`) VALUES
  (62501, 'QualityGroup', 'OP062', 105, 1, '输入轴', '扭矩', 2, 1, '', '', '', ''),
  (62502, 'QualityGroup', 'OP062', 105, 1, '输入轴', '扭矩', 2, 2, '50', '55', '45', 'Nm'),
  (62503, 'QualityGroup', 'OP062', 105, 1, '输入轴', '扭矩', 2, 3, '', '', '', ''),
  (62504, 'QualityGroup', 'OP062', 105, 1, '输入轴', '扭矩', 2, 4, '', '', '', '');

-- Pop-up notices, the materials per station and product type (by type name) and the station's
-- list for the product on it now, the part trace, cycle records, NG holds, line state and the
-- products' orders are db/35_mis_base.sql's (the materials of these stations are its
-- 电子看板_装配零件 rows by type name, below). The material pushes per product: nothing writes
-- them since 电子看板_装配零件_临时表_物料推送_增加 is db/35's.
CREATE TABLE IF NOT EXISTS `电子看板_装配零件_物料推送` (
  `ID` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `发动机号` varchar(100),
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
-- One item of a station's MOBY record, by the name the code gives it (MobyTagType).
CREATE TABLE IF NOT EXISTS `测量数据工位_监控系统_MOBY_单项` (
  `工位号` varchar(50) NOT NULL, `项目` varchar(50) NOT NULL, `值` varchar(200),
  `更新时间` datetime NOT NULL DEFAULT current_timestamp(), PRIMARY KEY (`工位号`, `项目`)
);
-- Sub-line matching: matched parts per station, and the sub-line → main-line product pairs.
CREATE TABLE IF NOT EXISTS `测量数据工位_子线匹配数量` (
  `工位号` varchar(50) NOT NULL PRIMARY KEY, `匹配数量` int DEFAULT 0
);
CREATE TABLE IF NOT EXISTS `测量数据_主线子线_匹配关系` (
  `ID` int AUTO_INCREMENT PRIMARY KEY, `子线发动机号` varchar(100), `产品型号代码` int, `发动机型号` varchar(100),
  `主线发动机号` varchar(100), `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
-- 北汽 gearbox line: orders per line-entry station, serials on line, their PTO options, the recipe.
CREATE TABLE IF NOT EXISTS `生产计划_派工订单_上线工位` (
  `ID` int AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `订单号` varchar(100), `机型代码` int,
  `机型` varchar(100), `计划数量` int, `完成数量` int DEFAULT 0
);
CREATE TABLE IF NOT EXISTS `北汽福田变速器序列号总线上线` (
  `ID` int AUTO_INCREMENT PRIMARY KEY, `变速器序列号` varchar(100), `基本型号代码` int, `基本型号` varchar(100),
  `工位号` varchar(50), `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
CREATE TABLE IF NOT EXISTS `北汽福田变速器序列号_取力器配置` (
  `变速器序列号` varchar(100) NOT NULL PRIMARY KEY, `PTOpenairCase` int DEFAULT 0, `PTOilPump` int DEFAULT 0,
  `PTBypassValve` int DEFAULT 0, `PTIAMParameter` int DEFAULT 0, `PTOncoMachine` varchar(100) DEFAULT ''
);
CREATE TABLE IF NOT EXISTS `PLC_配方` (
  `ID` int AUTO_INCREMENT PRIMARY KEY, `配方名称` varchar(100), `配方数据` blob, `配方地址` varchar(50),
  `是否当前` int DEFAULT 0
);

DELIMITER //
CREATE PROCEDURE IF NOT EXISTS `测量数据工位_监控系统_MOBY_单项_修改`(IN `工位号` varchar(50), IN `项目` varchar(50), IN `值` varchar(200))
BEGIN
  REPLACE INTO `测量数据工位_监控系统_MOBY_单项` (`工位号`, `项目`, `值`) VALUES (`工位号`, `项目`, `值`);
  INSERT IGNORE INTO `测量数据工位_监控系统_MOBY` (`工位号`) VALUES (`工位号`);
  UPDATE `测量数据工位_监控系统_MOBY` m SET
    m.`机型代码` = IF(`项目` = 'EngineTypeID', CAST(`值` AS SIGNED), m.`机型代码`),
    m.`发动机型号` = IF(`项目` = 'EngineType', `值`, m.`发动机型号`),
    m.`变速器序列号` = IF(`项目` = 'EngineID', `值`, m.`变速器序列号`),
    m.`订单号` = IF(`项目` = 'OrderForm', `值`, m.`订单号`),
    m.`托盘号` = IF(`项目` = 'PartPallet_Code', `值`, m.`托盘号`),
    m.`更新时间` = now()
  WHERE m.`工位号` = `工位号`;
END//

CREATE PROCEDURE IF NOT EXISTS `电子看板_装配零件_临时表_增加_北汽`(IN `工位号` varchar(50))
BEGIN
  CALL `电子看板_装配零件_临时表_增加`(`工位号`);
END//
-- First station: the product's type is not known yet; the list is the one of the order planned there.
CREATE PROCEDURE IF NOT EXISTS `电子看板_装配零件_临时表_增加_北汽_首工位`(IN `工位号` varchar(50))
BEGIN
  DELETE t FROM `电子看板_装配零件_临时表` t WHERE t.`工位号` = `工位号`;
  INSERT INTO `电子看板_装配零件_临时表` (`工位号`, `发动机型号`, `物料号`, `物料名称`, `条码规则`, `数量`, `是否批次`, `是否MES校验`)
    SELECT b.`工位号`, b.`发动机型号`, b.`物料号`, b.`物料名称`, b.`条码规则`, b.`数量`, b.`是否批次`, b.`是否MES校验` FROM `电子看板_装配零件` b
    WHERE b.`工位号` = `工位号` AND b.`发动机型号` = (SELECT o.`机型` FROM `生产计划_派工订单_上线工位` o
      WHERE o.`工位号` = `工位号` AND o.`完成数量` < o.`计划数量` ORDER BY o.`ID` LIMIT 1);
END//
-- The materials of the given type that the station's present list lacks.
CREATE PROCEDURE IF NOT EXISTS `电子看板_装配零件_机型切换_差异物料_查询`(IN `工位号` varchar(50), IN `发动机型号` varchar(100))
BEGIN
  SELECT b.`物料号` AS `物料编码`, b.`物料名称` FROM `电子看板_装配零件` b
  WHERE b.`工位号` = `工位号` AND b.`发动机型号` = `发动机型号`
    AND NOT EXISTS (SELECT 1 FROM `电子看板_装配零件_临时表` t WHERE t.`工位号` = b.`工位号` AND t.`物料号` = b.`物料号`);
END//

CREATE PROCEDURE IF NOT EXISTS `测量数据工位_子线匹配数量_查询`(IN `工位号` varchar(50), OUT `匹配数量` int)
BEGIN
  SET `匹配数量` = IFNULL((SELECT c.`匹配数量` FROM `测量数据工位_子线匹配数量` c WHERE c.`工位号` = `工位号`), 0);
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据工位_子线匹配数量_修改`(IN `工位号` varchar(50), IN `匹配数量` int)
BEGIN
  REPLACE INTO `测量数据工位_子线匹配数量` (`工位号`, `匹配数量`) VALUES (`工位号`, `匹配数量`);
END//
CREATE PROCEDURE IF NOT EXISTS `测量数据_主线子线_匹配关系_增加`(IN `子线发动机号` varchar(100), IN `产品型号代码` int, IN `发动机型号` varchar(100), IN `主线发动机号` varchar(100))
BEGIN
  INSERT INTO `测量数据_主线子线_匹配关系` (`子线发动机号`, `产品型号代码`, `发动机型号`, `主线发动机号`)
  VALUES (`子线发动机号`, `产品型号代码`, `发动机型号`, `主线发动机号`);
END//

-- 北汽 gearbox serials: IsRepeatedNumber 1 for a serial already on the line, with its type.
CREATE PROCEDURE IF NOT EXISTS `北汽福田变速器序列号总线上线_获得机型信息`(IN `变速器序列号` varchar(100))
BEGIN
  SELECT IF(COUNT(u.`ID`) > 0, 1, 0) AS `IsRepeatedNumber`, IFNULL(MAX(u.`基本型号代码`), 0) AS `EngineTypeID`,
    IFNULL(MAX(u.`基本型号`), '') AS `EngineType`
  FROM `北汽福田变速器序列号总线上线` u WHERE u.`变速器序列号` = `变速器序列号`;
END//
CREATE PROCEDURE IF NOT EXISTS `北汽福田变速器序列号总线上线_增加`(IN `变速器序列号` varchar(100), IN `基本型号代码` int, IN `基本型号` varchar(100), IN `工位号` varchar(50))
BEGIN
  INSERT INTO `北汽福田变速器序列号总线上线` (`变速器序列号`, `基本型号代码`, `基本型号`, `工位号`)
  VALUES (`变速器序列号`, `基本型号代码`, `基本型号`, `工位号`);
END//
CREATE PROCEDURE IF NOT EXISTS `生产计划_派工订单_上线工位_当前订单_查询`(IN `工位号` varchar(50))
BEGIN
  SELECT o.`机型代码`, o.`机型`, o.`订单号`, o.`完成数量`, o.`计划数量` FROM `生产计划_派工订单_上线工位` o
  WHERE o.`工位号` = `工位号` AND o.`完成数量` < o.`计划数量` ORDER BY o.`ID` LIMIT 1;
END//
CREATE PROCEDURE IF NOT EXISTS `北汽福田变速器序列号_取力器配置_查询`(IN `变速器序列号` varchar(100))
BEGIN
  SELECT p.* FROM `北汽福田变速器序列号_取力器配置` p WHERE p.`变速器序列号` = `变速器序列号`;
END//
CREATE PROCEDURE IF NOT EXISTS `PLC_配方_当前配方_查询`()
BEGIN
  SELECT r.`配方数据`, r.`配方地址` FROM `PLC_配方` r WHERE r.`是否当前` = 1 ORDER BY r.`ID` DESC LIMIT 1;
END//
DELIMITER ;

-- Demo rows: materials per station and type (name), the orders
-- at the gearbox line-entry stations, a serial already on the line, the current recipe.
INSERT INTO `电子看板_装配零件` (`工位号`, `发动机型号`, `物料号`, `物料名称`, `条码规则`) VALUES
  ('OP062', 'BJ-6T', 'M62A', '输入轴', 'M62A'),
  ('OP053', 'BJ-6T', 'M53A', '壳体', 'M53A'),
  ('OP059', 'BJ-8T', 'M59A', '壳体', 'M59A');
INSERT INTO `生产计划_派工订单_上线工位` (`工位号`, `订单号`, `机型代码`, `机型`, `计划数量`, `完成数量`) VALUES
  ('OP053', 'ORD-053', 301, 'BJ-6T', 100, 0),
  ('OP059', 'ORD-059', 302, 'BJ-8T', 100, 0);
INSERT INTO `北汽福田变速器序列号总线上线` (`变速器序列号`, `基本型号代码`, `基本型号`, `工位号`) VALUES
  ('BQ*DEMO*0001', 301, 'BJ-6T', 'OP053');
INSERT INTO `PLC_配方` (`配方名称`, `配方数据`, `配方地址`, `是否当前`) VALUES
  ('BJ-6T', X'0A0B0C0D', 'DB411.10', 1);
