-- Quality records: one index row per product and station save, its detail rows keyed by Id_tagCF.
-- In procedures a parameter hides a column of the same name: columns are always written with
-- their table's alias.
CREATE TABLE `测量数据合格索引` (
  `Id_tagCF` int NOT NULL AUTO_INCREMENT PRIMARY KEY,
  `EngineID` varchar(100), `TagID_CF` varchar(50), `EngineType` varchar(100), `EngineTypeID` int,
  `工位号` varchar(50), `托盘编号` varchar(50), `合格标志` int,
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

CREATE TABLE `测量数据合格` (
  `Id_tagCF` int, `EngineTypeID` int, `EngineID` varchar(100), `TagID` varchar(50),
  `TagValue` varchar(200), `IsGoodBad` int, `测量位置` varchar(100), `测量项目` varchar(100),
  `工位号` varchar(50), `理论值` varchar(50), `上限值` varchar(50), `下限值` varchar(50),
  `测量单位` varchar(20), `列位置` int, `变量排序` int, `是否禁用` int, `工位类型` varchar(50),
  `接口输出` varchar(50), `是否备份` int,
  `创建时间` datetime NOT NULL DEFAULT current_timestamp()
);

DELIMITER //
CREATE PROCEDURE `测量数据合格索引_增加`(IN `EngineID` varchar(100), IN `TagID_CF` varchar(50),
  IN `EngineType` varchar(100), IN `EngineTypeID` int, IN `工位号` varchar(50), IN `托盘编号` varchar(50),
  IN `合格标志` int, OUT `Id_tagCF` int)
BEGIN
  INSERT INTO `测量数据合格索引` (`EngineID`, `TagID_CF`, `EngineType`, `EngineTypeID`, `工位号`, `托盘编号`, `合格标志`)
  VALUES (`EngineID`, `TagID_CF`, `EngineType`, `EngineTypeID`, `工位号`, `托盘编号`, `合格标志`);
  SET `Id_tagCF` = LAST_INSERT_ID();
  SELECT `Id_tagCF` AS `Id_tagCF`;
END//
DELIMITER ;
