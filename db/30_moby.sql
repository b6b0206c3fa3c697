-- MOBY: the product each station holds now (one row per station).
CREATE TABLE `测量数据工位_监控系统_MOBY` (
  `工位号` varchar(50) NOT NULL PRIMARY KEY, `订单号` varchar(100) DEFAULT '', `机型代码` int DEFAULT 0,
  `发动机型号` varchar(100) DEFAULT '', `变速器序列号` varchar(100) DEFAULT '', `托盘号` varchar(50) DEFAULT '0',
  `返修标志` int DEFAULT 0, `拆解标志` int DEFAULT 0, `拆解返修条码` varchar(100) DEFAULT '',
  `更新时间` datetime NOT NULL DEFAULT current_timestamp()
);

DELIMITER //
CREATE PROCEDURE `测量数据工位_监控系统_MOBY_增加`(IN `工位号` varchar(50), IN `订单号` varchar(100),
  IN `产品型号代码` int, IN `发动机型号` varchar(100), IN `发动机号` varchar(100), IN `托盘号` varchar(50),
  IN `返修标志` int, IN `拆解标志` int, IN `拆解返修条码` varchar(100))
BEGIN
  REPLACE INTO `测量数据工位_监控系统_MOBY` (`工位号`, `订单号`, `机型代码`, `发动机型号`, `变速器序列号`, `托盘号`, `返修标志`, `拆解标志`, `拆解返修条码`)
  VALUES (`工位号`, IFNULL(`订单号`, ''), IFNULL(`产品型号代码`, 0), IFNULL(`发动机型号`, ''), IFNULL(`发动机号`, ''),
    IFNULL(`托盘号`, '0'), IFNULL(`返修标志`, 0), IFNULL(`拆解标志`, 0), IFNULL(`拆解返修条码`, ''));
END//
CREATE PROCEDURE `测量数据工位_监控系统_MOBY_查询`(IN `工位号` varchar(50))
BEGIN
  SELECT m.* FROM `测量数据工位_监控系统_MOBY` m WHERE m.`工位号` = `工位号`;
END//
DELIMITER ;
