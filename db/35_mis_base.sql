-- Stations without a plug-in (MIS_BASE and Function): the station's parts and their scans, the
-- material trace, terminal notices, NG holds, line state, cycle records and shift counts, the
-- quality detail insert, and what the terminal answers read (parts, process steps, product
-- pictures, the station's orders), with the demo rows for OP010 and the automatic station OP080.
-- In procedures a parameter hides a column of the same name: columns are always written with
-- their table's alias.

-- The automatic station (no station computer: Function saves its cycle at the end of work).
INSERT INTO `MES_计划BOM_工位与名称` (`工位号`, `站序`, `工位名称`, `是否有工位计算机`, `MesServerCode`, `MesDll`) VALUES
  ('OP080', 80, '自动工位', '0', '', '');
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`)
  SELECT s.`站序` * 1000 + y.`变量类型代码`, y.`TagName`, s.`工位号`, y.`变量类型代码`
  FROM `MES_计划BOM_工位与名称` s JOIN `MES_基本变量变量类型代码` y ON y.`变量类型代码` < 1000 AND y.`变量类型代码` NOT IN (101, 102, 105)
  WHERE s.`工位号` = 'OP080';
-- OP010's judgements of its two quality items (变量特点 1, by 列位置): 1 good, 2 bad.
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`, `列位置`, `测量位置`, `测量项目`, `变量特点`, `变量排序`) VALUES
  (10503, 'QualityDataB', 'OP010', 102, 1, '缸孔1', '直径判定', 1, 1),
  (10504, 'QualityDataB', 'OP010', 102, 2, '缸孔2', '直径判定', 1, 2);

-- Parts: the station's bill per product type, the station's list for the present workpiece
-- (临时表), and the last scan of each batch part (one scan serves many workpieces). A bill row is
-- for a type code (机型代码) or a type name (发动机型号). A scan whose code starts with 条码规则
-- (a LIKE pattern) is that part; 是否批次: a batch part; 是否MES校验: assembled to the SFC at the MOM.
CREATE TABLE `电子看板_装配零件` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `机型代码` int, `发动机型号` varchar(100), `物料号` varchar(100),
  `物料名称` varchar(100), `条码规则` varchar(100) DEFAULT '', `数量` int DEFAULT 1, `是否批次` int DEFAULT 0,
  `是否MES校验` int DEFAULT 0
);
CREATE TABLE `电子看板_装配零件_临时表` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `机型代码` int, `发动机号` varchar(100) DEFAULT '',
  `发动机型号` varchar(100) DEFAULT '', `物料号` varchar(100), `物料名称` varchar(100), `条码规则` varchar(100) DEFAULT '',
  `数量` int DEFAULT 1, `是否批次` int DEFAULT 0, `是否MES校验` int DEFAULT 0,
  `物料条码` varchar(200) DEFAULT '', `批次号` varchar(200) DEFAULT '', `扫码状态` int DEFAULT 0, `扫码时间` datetime NULL
);
CREATE TABLE `电子看板_装配零件_批次物料` (
  `工位号` varchar(50) NOT NULL, `零件号` varchar(50) NOT NULL, `零件条码` varchar(100),
  `更新时间` datetime NOT NULL DEFAULT current_timestamp(), PRIMARY KEY (`工位号`, `零件号`)
);
CREATE TABLE `MES_装配数据_零部件追溯` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `发动机号` varchar(100), `订单号` varchar(100) DEFAULT '',
  `发动机型号` varchar(100) DEFAULT '', `物料号` varchar(100), `物料名称` varchar(100), `物料条码` varchar(200),
  `批次号` varchar(200) DEFAULT '', `放行方式` int, `是否合格` int DEFAULT 1, `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

CREATE TABLE `MES界面显示_弹窗消息` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `Notice` text,
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
CREATE TABLE `测量数据发动机不合格` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `发动机号` varchar(100),
  `不合格项目` varchar(200), `备注` varchar(200), `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);
CREATE TABLE `测量数据工位_监控系统_线态` (
  `工位号` varchar(50) NOT NULL PRIMARY KEY, `线态` varchar(10),
  `更新时间` datetime NOT NULL DEFAULT current_timestamp()
);
-- One row per workpiece leaving a station (上线工位号: the station a repaired product went back on at).
CREATE TABLE `测量数据发动机在线状态` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `发动机号` varchar(100) DEFAULT '',
  `发动机型号` varchar(100) DEFAULT '', `上线工位号` varchar(50) DEFAULT '',
  `托盘编号` int DEFAULT 0, `到达时间` datetime, `离开时间` datetime, `在线时间` int, `目标时间` int,
  `线体类型` varchar(20), `是否合格` varchar(10), `工位上下线类型` int, `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

-- What the terminal shows: process steps per station and type, product pictures, orders.
-- 工步 is 工步号 under the name db/50 reads it by.
CREATE TABLE `电子看板_工序内容` (
  `ID` int NOT NULL AUTO_INCREMENT PRIMARY KEY, `工位号` varchar(50), `机型代码` int, `工步号` int,
  `工序内容` varchar(200), `工艺要求` varchar(200) DEFAULT '', `工步` int AS (`工步号`) VIRTUAL
);
CREATE TABLE `电子看板_工位名称与产品型号产品图片` (
  `工位号` varchar(50) NOT NULL, `产品型号代码` int NOT NULL, `产品图片` longblob,
  PRIMARY KEY (`工位号`, `产品型号代码`)
);
-- The workpieces of each order (the orders: 生产计划_派工订单, db/40_mom.sql).
CREATE TABLE `生产计划_派工订单_发动机号` (
  `发动机号` varchar(100) NOT NULL PRIMARY KEY, `订单号` varchar(100), `拆解标志` int DEFAULT 0,
  `拆解返修条码` varchar(100) DEFAULT ''
);

DELIMITER //
-- The station's list for its present workpiece (its MOBY row), all unscanned: the bill of its
-- type code or its type name.
CREATE PROCEDURE `电子看板_装配零件_临时表_增加`(IN `工位号` varchar(50))
BEGIN
  DELETE t FROM `电子看板_装配零件_临时表` t WHERE t.`工位号` = `工位号`;
  INSERT INTO `电子看板_装配零件_临时表` (`工位号`, `机型代码`, `发动机号`, `发动机型号`, `物料号`, `物料名称`, `条码规则`, `数量`, `是否批次`, `是否MES校验`)
  SELECT b.`工位号`, m.`机型代码`, m.`变速器序列号`, m.`发动机型号`, b.`物料号`, b.`物料名称`, b.`条码规则`, b.`数量`, b.`是否批次`, b.`是否MES校验`
  FROM `电子看板_装配零件` b JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = b.`工位号` AND (m.`机型代码` = b.`机型代码` OR m.`发动机型号` = b.`发动机型号`)
  WHERE b.`工位号` = `工位号` ORDER BY b.`ID`;
END//
-- Batch parts of the list still unscanned take the station's last scan of that part.
CREATE PROCEDURE `电子看板_装配零件_临时表_物料推送_增加`(IN `工位号` varchar(50))
BEGIN
  UPDATE `电子看板_装配零件_临时表` t JOIN `电子看板_装配零件_批次物料` p ON p.`工位号` = t.`工位号` AND p.`零件号` = t.`物料号`
  SET t.`物料条码` = p.`零件条码`, t.`扫码状态` = 1, t.`扫码时间` = NOW()
  WHERE t.`工位号` = `工位号` AND t.`是否批次` = 1 AND t.`扫码状态` = 0;
END//
-- A scan fills the first part of the list whose barcode rule starts the code, an unscanned one
-- first; 是否有效 is 0 when no part of the list matches.
CREATE PROCEDURE `电子看板_装配零件_临时表_修改_零件条码_扫码`(IN `工位号` varchar(50), IN `条码` varchar(200), OUT `是否有效` int)
BEGIN
  DECLARE v_ID int;
  SET v_ID = (SELECT t.`ID` FROM `电子看板_装配零件_临时表` t
    WHERE t.`工位号` = `工位号` AND t.`条码规则` <> '' AND `条码` LIKE CONCAT(t.`条码规则`, '%') ORDER BY t.`扫码状态`, t.`ID` LIMIT 1);
  IF v_ID IS NULL THEN
    SET `是否有效` = 0;
  ELSE
    UPDATE `电子看板_装配零件_临时表` t SET t.`物料条码` = `条码`, t.`扫码状态` = 1, t.`扫码时间` = NOW() WHERE t.`ID` = v_ID;
    REPLACE INTO `电子看板_装配零件_批次物料` (`工位号`, `零件号`, `零件条码`)
      SELECT t.`工位号`, t.`物料号`, t.`物料条码` FROM `电子看板_装配零件_临时表` t WHERE t.`ID` = v_ID AND t.`是否批次` = 1;
    SET `是否有效` = 1;
  END IF;
END//
-- 1 when no part of the station's list is left unscanned.
CREATE PROCEDURE `电子看板_装配零件_临时表_判断_是否允许工作`(IN `工位号` varchar(50), OUT `是否允许工作` int)
BEGIN
  SET `是否允许工作` = IF(EXISTS(SELECT 1 FROM `电子看板_装配零件_临时表` t WHERE t.`工位号` = `工位号` AND t.`扫码状态` = 0), 0, 1);
END//
CREATE PROCEDURE `电子看板_装配零件_临时表_查询`(IN `工位号` varchar(50))
BEGIN
  SELECT t.`物料号` AS `零件号`, t.`物料名称` AS `零件名称`, t.`数量`, t.`是否批次`, t.`物料条码` AS `零件条码`, t.`扫码状态`, t.`扫码时间`
  FROM `电子看板_装配零件_临时表` t WHERE t.`工位号` = `工位号` ORDER BY t.`ID`;
END//
-- The material check is done: the scanned parts are traced to the workpiece the list was built
-- for (else the station's present one), with how it was released.
CREATE PROCEDURE `MES_装配数据_零部件追溯_增加`(IN `工位号` varchar(50), IN `放行方式` int)
BEGIN
  INSERT INTO `MES_装配数据_零部件追溯` (`工位号`, `发动机号`, `订单号`, `发动机型号`, `物料号`, `物料名称`, `物料条码`, `批次号`, `放行方式`, `是否合格`)
  SELECT t.`工位号`, COALESCE(NULLIF(t.`发动机号`, ''), m.`变速器序列号`, ''), IFNULL(m.`订单号`, ''),
    COALESCE(NULLIF(t.`发动机型号`, ''), m.`发动机型号`, ''), t.`物料号`, t.`物料名称`, t.`物料条码`, t.`批次号`, `放行方式`, 1
  FROM `电子看板_装配零件_临时表` t LEFT JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = t.`工位号`
  WHERE t.`工位号` = `工位号` AND t.`扫码状态` = 1 ORDER BY t.`ID`;
END//

CREATE PROCEDURE `MES界面显示_弹窗消息_增加`(IN `工位号` varchar(50), IN `Notice` text)
BEGIN
  INSERT INTO `MES界面显示_弹窗消息` (`工位号`, `Notice`) VALUES (`工位号`, `Notice`);
END//
-- The station's latest notices, newest first.
CREATE PROCEDURE `MES界面显示_弹窗消息_查询`(IN `工位号` varchar(50))
BEGIN
  SELECT n.`ID`, n.`工位号`, n.`Notice`, n.`创建时间` FROM `MES界面显示_弹窗消息` n
  WHERE n.`工位号` = `工位号` ORDER BY n.`ID` DESC LIMIT 10;
END//

CREATE PROCEDURE `测量数据发动机不合格_增加`(IN `工位号` varchar(50), IN `发动机号` varchar(100), IN `不合格项目` varchar(200), IN `备注` varchar(200))
BEGIN
  INSERT INTO `测量数据发动机不合格` (`工位号`, `发动机号`, `不合格项目`, `备注`) VALUES (`工位号`, `发动机号`, `不合格项目`, `备注`);
END//
CREATE PROCEDURE `测量数据发动机不合格_删除`(IN `工位号` varchar(50), IN `发动机号` varchar(100))
BEGIN
  DELETE FROM `测量数据发动机不合格` WHERE `测量数据发动机不合格`.`工位号` = `工位号` AND `测量数据发动机不合格`.`发动机号` = `发动机号`;
END//
CREATE PROCEDURE `测量数据工位_监控系统_线态_修改`(IN `工位号` varchar(50), IN `线态` varchar(10))
BEGIN
  REPLACE INTO `测量数据工位_监控系统_线态` (`工位号`, `线态`) VALUES (`工位号`, `线态`);
END//

-- A cycle of the station's present workpiece (its MOBY row); times not given are its arrival
-- (db/50's 测量数据工位_托盘到位) and now.
CREATE PROCEDURE `测量数据发动机在线状态_增加数据`(IN `工位号` varchar(50), IN `到达时间` datetime, IN `离开时间` datetime,
  IN `在线时间` int, IN `目标时间` int, IN `线体类型` varchar(20), IN `是否合格` varchar(10), IN `工位上下线类型` int)
BEGIN
  DECLARE a datetime;
  DECLARE l datetime;
  SET a = IFNULL(`到达时间`, IFNULL((SELECT w.`到位时间` FROM `测量数据工位_托盘到位` w WHERE w.`工位号` = `工位号`), NOW()));
  SET l = IFNULL(`离开时间`, NOW());
  INSERT INTO `测量数据发动机在线状态` (`工位号`, `发动机号`, `发动机型号`, `到达时间`, `离开时间`, `在线时间`, `目标时间`, `线体类型`, `是否合格`, `工位上下线类型`)
  SELECT `工位号`, IFNULL(m.`变速器序列号`, ''), IFNULL(m.`发动机型号`, ''), a, l, IFNULL(`在线时间`, TIMESTAMPDIFF(SECOND, a, l)),
    `目标时间`, `线体类型`, `是否合格`, `工位上下线类型`
  FROM (SELECT 1) x LEFT JOIN `测量数据工位_监控系统_MOBY` m ON m.`工位号` = `工位号`;
END//
CREATE PROCEDURE `测量数据发动机在线状态_增加数据_自动工位`(IN `工位号` varchar(50), IN `发动机号` varchar(100), IN `托盘编号` int,
  IN `到达时间` datetime, IN `离开时间` datetime, IN `在线时间` int, IN `目标时间` int, IN `线体类型` varchar(20),
  IN `是否合格` varchar(10), IN `工位上下线类型` int)
BEGIN
  INSERT INTO `测量数据发动机在线状态` (`工位号`, `发动机号`, `托盘编号`, `到达时间`, `离开时间`, `在线时间`, `目标时间`, `线体类型`, `是否合格`, `工位上下线类型`)
  VALUES (`工位号`, `发动机号`, `托盘编号`, `到达时间`, `离开时间`, `在线时间`, `目标时间`, `线体类型`, `是否合格`, `工位上下线类型`);
END//
-- Today's count of workpieces that left the station and their mean seconds on station; for
-- records without times on station, the mean seconds between them.
CREATE PROCEDURE `基本数据_工作日历_班次产量查询_New`(IN `工位号` varchar(50), OUT `在线产量` bigint, OUT `在线节拍` bigint)
BEGIN
  SELECT COUNT(*), IFNULL(ROUND(AVG(s.`在线时间`)),
      IF(COUNT(*) > 1, TIMESTAMPDIFF(SECOND, MIN(s.`创建时间`), MAX(s.`创建时间`)) DIV (COUNT(*) - 1), 0))
    INTO `在线产量`, `在线节拍`
  FROM `测量数据发动机在线状态` s WHERE s.`工位号` = `工位号` AND IFNULL(s.`离开时间`, s.`创建时间`) >= CURDATE();
END//

-- One measured item of a quality record (the detail rows of 测量数据合格索引).
CREATE PROCEDURE `测量数据合格_增加`(IN `Id_tagCF` int, IN `EngineTypeID` int, IN `EngineID` varchar(100), IN `TagID` varchar(50),
  IN `TagValue` varchar(200), IN `IsGoodBad` int, IN `测量位置` varchar(100), IN `测量项目` varchar(100), IN `工位号` varchar(50),
  IN `理论值` varchar(50), IN `上限值` varchar(50), IN `下限值` varchar(50), IN `测量单位` varchar(20), IN `列位置` int, IN `变量排序` int)
BEGIN
  INSERT INTO `测量数据合格` (`Id_tagCF`, `EngineTypeID`, `EngineID`, `TagID`, `TagValue`, `IsGoodBad`, `测量位置`, `测量项目`, `工位号`,
    `理论值`, `上限值`, `下限值`, `测量单位`, `列位置`, `变量排序`)
  VALUES (`Id_tagCF`, `EngineTypeID`, `EngineID`, `TagID`, `TagValue`, `IsGoodBad`, `测量位置`, `测量项目`, `工位号`,
    `理论值`, `上限值`, `下限值`, `测量单位`, `列位置`, `变量排序`);
END//

CREATE PROCEDURE `电子看板_工序内容_临时表_查询`(IN `工位号` varchar(50), IN `产品型号代码` int)
BEGIN
  SELECT p.`工步号`, p.`工序内容`, p.`工艺要求` FROM `电子看板_工序内容` p
  WHERE p.`工位号` = `工位号` AND p.`机型代码` = `产品型号代码` ORDER BY p.`工步号`;
END//
CREATE PROCEDURE `电子看板_工位名称与产品型号产品图片_查询`(IN `工位号` varchar(50), IN `产品型号代码` int)
BEGIN
  SELECT g.`产品图片` FROM `电子看板_工位名称与产品型号产品图片` g WHERE g.`工位号` = `工位号` AND g.`产品型号代码` = `产品型号代码`;
END//
-- The orders the station may start that are not done: the one running is the selected one,
-- its issued serials the count done.
CREATE PROCEDURE `生产计划_派工订单_查询_工位执行`(IN `工位号` varchar(50))
BEGIN
  SELECT o.`订单号`, o.`机型代码`, o.`机型`, o.`计划数量`, o.`上线数量` AS `完成数量`, IF(o.`状态` = '执行', 1, 0) AS `选择标志`,
    0 AS `订单选择权限`, o.`状态`, 0 AS `是否超标`, o.`创建时间`
  FROM `生产计划_派工订单` o WHERE (o.`上线工位` = '' OR o.`上线工位` = `工位号`) AND o.`状态` <> '完成'
  ORDER BY o.`创建时间`, o.`订单号`;
END//
-- The order of a workpiece and its disassembly data.
CREATE PROCEDURE `生产计划_派工订单_发动机号_查询`(IN `工位号` varchar(50), IN `发动机号` varchar(100))
BEGIN
  SELECT e.`订单号`, e.`拆解标志`, e.`拆解返修条码` FROM `生产计划_派工订单_发动机号` e WHERE e.`发动机号` = `发动机号`;
END//
DELIMITER ;

-- Demo rows: OP010 builds type 1 with a bolt (scanned each time) and a filter batch.
INSERT INTO `电子看板_装配零件` (`工位号`, `机型代码`, `物料号`, `物料名称`, `条码规则`, `数量`, `是否批次`) VALUES
  ('OP010', 1, 'P1001', '缸盖螺栓', 'P1001-%', 1, 0),
  ('OP010', 1, 'P1002', '机油滤清器', 'P1002-%', 1, 1);
INSERT INTO `电子看板_工序内容` (`工位号`, `机型代码`, `工步号`, `工序内容`, `工艺要求`) VALUES
  ('OP010', 1, 1, '扫描缸盖螺栓与机油滤清器', '条码清晰'),
  ('OP010', 1, 2, '上线并确认机型', '机型与订单一致');
-- A 1x1 PNG.
INSERT INTO `电子看板_工位名称与产品型号产品图片` (`工位号`, `产品型号代码`, `产品图片`) VALUES
  ('OP010', 1, UNHEX('89504E470D0A1A0A0000000D49484452000000010000000108060000001F15C4890000000D49444154789C63F8CFC0F01F0005000201A5F6E5D40000000049454E44AE426082'));
INSERT INTO `生产计划_派工订单_发动机号` (`发动机号`, `订单号`) VALUES ('E010-DEMO', 'DEMO-ORDER-01');
-- OP010 holds a type-1 workpiece, its part list built.
CALL `测量数据工位_监控系统_MOBY_增加`('OP010', 'DEMO-ORDER-01', 1, '发动机A', 'E010-DEMO', '1', 0, 0, '');
CALL `电子看板_装配零件_临时表_增加`('OP010');
