-- The line: stations, tag types and tags, and the queries the start and the PLC layer run,
-- with the demo line's rows. A station's tags are numbered 站序*1000 + 变量类型代码.
CREATE TABLE `MES_计划BOM_工位与名称` (
  `工位号` varchar(50) NOT NULL PRIMARY KEY, `站序` int NOT NULL, `工位名称` varchar(100),
  `监控属性代码` varchar(10) DEFAULT '1', `是否监控` int DEFAULT 1, `是否通过监控系统保存数据` int DEFAULT 1,
  `目标循环时间` int DEFAULT 60, `线体类型` varchar(20) DEFAULT '主线', `是否有工位计算机` varchar(10) DEFAULT '1',
  `工位上下线类型` int DEFAULT 0, `大屏幕代码` int DEFAULT 0, `工步属性` int DEFAULT 0,
  `返修工位号` varchar(50) DEFAULT '', `MesServerCode` varchar(50) DEFAULT '', `MesDll` varchar(100) DEFAULT ''
);

CREATE TABLE `MES_基本变量变量类型代码` (
  `序号` int AUTO_INCREMENT PRIMARY KEY, `变量类型` varchar(50), `TagTypeDataType` varchar(20),
  `TagName` varchar(50), `变量类型代码` int, `TagTypeChange` varchar(50) DEFAULT '',
  `MesTagTypeChange` varchar(50) DEFAULT '', `WebTagTypeChange` varchar(50) DEFAULT '', `信号点名称` varchar(50)
);

CREATE TABLE `MES_基本变量_原始数据` (
  `TagID` int NOT NULL PRIMARY KEY, `TagName` varchar(100), `工位号` varchar(50), `数据来源` varchar(50) DEFAULT '',
  `TagTypeID` int DEFAULT 0, `TagLong` int DEFAULT 1, `列位置` int DEFAULT 0, `测量位置` varchar(100) DEFAULT '',
  `变量类型代码` int, `测量项目` varchar(100) DEFAULT '', `TagAdr` varchar(50) DEFAULT '', `TagAdrDemo` varchar(50) DEFAULT '',
  `变量特点` int DEFAULT 0, `变量排序` int DEFAULT 0, `是否启用` int DEFAULT 1, `监控属性代码` varchar(10) DEFAULT '1',
  `OpcServer_OPNAME` varchar(10) DEFAULT '', `理论值` varchar(50) DEFAULT '', `上限值` varchar(50) DEFAULT '',
  `下限值` varchar(50) DEFAULT '', `测量单位` varchar(20) DEFAULT ''
);

DELIMITER //
CREATE PROCEDURE `MES_基本变量_原始数据_根据工位号查询`(IN `工位号` varchar(50))
BEGIN
  SELECT t.* FROM `MES_基本变量_原始数据` t WHERE `工位号` = '' OR t.`工位号` = `工位号` ORDER BY t.`TagID`;
END//
CREATE PROCEDURE `MES_计划BOM_工位与名称_查询应用程序`()
BEGIN
  SELECT s.`工位号`, s.`MesServerCode`, s.`MesDll` FROM `MES_计划BOM_工位与名称` s ORDER BY s.`工位号`;
END//
DELIMITER ;

-- Tag types: EnumTagTypeCodeID's codes, then the signals MIS_BASE names that it lacks (300 on),
-- then the quality data codes.
INSERT INTO `MES_基本变量变量类型代码` (`变量类型`, `TagTypeDataType`, `TagName`, `变量类型代码`, `信号点名称`) VALUES
  ('WorkStart', 'Boolean', 'WorkStart', 2, 'WorkStart'),
  ('RepairPartStatusPLC', 'Int16', 'RepairPartStatusPLC', 3, 'RepairPartStatusPLC'),
  ('RepairPathString', 'String', 'RepairPathString', 4, 'RepairPathString'),
  ('EngineTypeGetOverMES', 'Boolean', 'EngineTypeGetOverMES', 5, 'EngineTypeGetOverMES'),
  ('PartPalletGoOver', 'Int16', 'PartPalletGoOver', 6, 'PartPalletGoOver'),
  ('MaterialVerifyOver', 'Boolean', 'MaterialVerifyOver', 7, 'MaterialVerifyOver'),
  ('FalseGo', 'Boolean', 'FalseGo', 8, 'FalseGo'),
  ('EngineTypeID', 'Int16', 'EngineTypeID', 9, 'EngineTypeID'),
  ('EngineID', 'String', 'EngineID', 10, 'EngineID'),
  ('EngineType', 'String', 'EngineType', 11, 'EngineType'),
  ('PartPalletStatus', 'Int16', 'PartPalletStatus', 13, 'PartPalletStatus'),
  ('HeartBeatPLC', 'Boolean', 'HeartBeatPLC', 14, 'HeartBeatPLC'),
  ('HeartBeatMIS', 'Boolean', 'HeartBeatMIS', 15, 'HeartBeatMIS'),
  ('TargetTimeRead', 'Int16', 'TargetTimeRead', 16, 'TargetTimeRead'),
  ('MachineTargetTime', 'Int16', 'MachineTargetTime', 17, 'MachineTargetTime'),
  ('MachineActualTime', 'Int16', 'MachineActualTime', 18, 'MachineActualTime'),
  ('MesRead', 'Boolean', 'MesRead', 19, 'MesRead'),
  ('MesReadOver', 'Boolean', 'MesReadOver', 20, 'MesReadOver'),
  ('QualityMask', 'Int16', 'QualityMask', 21, 'QualityMask'),
  ('PalletInfo', 'Int16', 'PalletInfo', 22, 'PalletInfo'),
  ('RepairStatusPLC', 'Int16', 'RepairStatusPLC', 23, 'RepairStatusPLC'),
  ('OrderNo', 'String', 'OrderNo', 24, 'OrderNo'),
  ('StorageNo', 'Int16', 'StorageNo', 25, 'StorageNo'),
  ('AllowPass', 'Boolean', 'AllowPass', 26, 'AllowPass'),
  ('PartLoadFinish', 'Boolean', 'PartLoadFinish', 27, 'PartLoadFinish'),
  ('Reserved_7', 'Int16', 'Reserved_7', 28, 'Reserved_7'),
  ('Reserved_8', 'Int16', 'Reserved_8', 29, 'Reserved_8'),
  ('Reserved_9', 'Int16', 'Reserved_9', 30, 'Reserved_9'),
  ('Reserved_10', 'Int16', 'Reserved_10', 31, 'Reserved_10'),
  ('Reserved_11', 'Int16', 'Reserved_11', 32, 'Reserved_11'),
  ('Reserved_12', 'Int16', 'Reserved_12', 33, 'Reserved_12'),
  ('Reserved_13', 'Int16', 'Reserved_13', 34, 'Reserved_13'),
  ('Reserved_14', 'Int16', 'Reserved_14', 35, 'Reserved_14'),
  ('PLCSPareint1', 'Int16', 'PLCSPareint1', 36, 'PLCSPareint1'),
  ('PLCSPareint2', 'Int16', 'PLCSPareint2', 37, 'PLCSPareint2'),
  ('PLCSPareint3', 'Int16', 'PLCSPareint3', 38, 'PLCSPareint3'),
  ('OrderFormPLC', 'String', 'OrderFormPLC', 39, 'OrderFormPLC'),
  ('PLCSarestring2', 'String', 'PLCSarestring2', 40, 'PLCSarestring2'),
  ('MarkID', 'Int16', 'MarkID', 42, 'MarkID'),
  ('PartLoad', 'Boolean', 'PartLoad', 43, 'PartLoad'),
  ('EngineTypeGetOverPLC', 'Boolean', 'EngineTypeGetOverPLC', 44, 'EngineTypeGetOverPLC'),
  ('PartLoadOK', 'Boolean', 'PartLoadOK', 48, 'PartLoadOK'),
  ('Reserved_18', 'Int16', 'Reserved_18', 49, 'Reserved_18'),
  ('PalletDown', 'Boolean', 'PalletDown', 50, 'PalletDown'),
  ('ConfirmOkGo', 'Boolean', 'ConfirmOkGo', 51, 'ConfirmOkGo'),
  ('ResetDevice', 'Boolean', 'ResetDevice', 52, 'ResetDevice'),
  ('UnloadCompleted', 'Int16', 'UnloadCompleted', 53, 'UnloadCompleted'),
  ('MachineTime_ReadOver', 'Boolean', 'MachineTime_ReadOver', 54, 'MachineTime_ReadOver'),
  ('Reserved_19', 'Int16', 'Reserved_19', 58, 'Reserved_19'),
  ('FixOK', 'Boolean', 'FixOK', 59, 'FixOK'),
  ('Reserved_21', 'Int16', 'Reserved_21', 61, 'Reserved_21'),
  ('Reserved_22', 'Int16', 'Reserved_22', 62, 'Reserved_22'),
  ('Reserved_23', 'Int16', 'Reserved_23', 63, 'Reserved_23'),
  ('Reserved_24', 'Int16', 'Reserved_24', 64, 'Reserved_24'),
  ('Reserved_25', 'Int16', 'Reserved_25', 65, 'Reserved_25'),
  ('FixAllow', 'Boolean', 'FixAllow', 66, 'FixAllow'),
  ('FixOver', 'Boolean', 'FixOver', 67, 'FixOver'),
  ('MatchingCompleted', 'Boolean', 'MatchingCompleted', 68, 'MatchingCompleted'),
  ('Match', 'Boolean', 'Match', 69, 'Match'),
  ('Reserved_2', 'Int16', 'Reserved_2', 70, 'Reserved_2'),
  ('IsAutoGetEngineID', 'Int16', 'IsAutoGetEngineID', 71, 'IsAutoGetEngineID'),
  ('RepairUplineMES', 'Boolean', 'RepairUplineMES', 72, 'RepairUplineMES'),
  ('EngineTypeID_MES', 'Int16', 'EngineTypeID_MES', 73, 'EngineTypeID_MES'),
  ('EngineID_MES', 'String', 'EngineID_MES', 74, 'EngineID_MES'),
  ('EngineType_MES', 'String', 'EngineType_MES', 75, 'EngineType_MES'),
  ('Reserved_20', 'Int16', 'Reserved_20', 76, 'Reserved_20'),
  ('ProcessCode', 'Int16', 'ProcessCode', 77, 'ProcessCode'),
  ('OnLineState', 'Int16', 'OnLineState', 79, 'OnLineState'),
  ('PartPalletCode', 'Int16', 'PartPalletCode', 80, 'PartPalletCode'),
  ('BoltCode', 'Int16', 'BoltCode', 88, 'BoltCode'),
  ('RepairStatus', 'Int16', 'RepairStatus', 93, 'RepairStatus'),
  ('Reserved_15', 'Int16', 'Reserved_15', 110, 'Reserved_15'),
  ('Reserved_16', 'Int16', 'Reserved_16', 111, 'Reserved_16'),
  ('Reserved_17', 'Int16', 'Reserved_17', 112, 'Reserved_17'),
  ('SPareint1', 'Int16', 'SPareint1', 113, 'SPareint1'),
  ('SPareint2', 'Int16', 'SPareint2', 114, 'SPareint2'),
  ('OrdeFormMES', 'String', 'OrdeFormMES', 116, 'OrdeFormMES'),
  ('Sparestring2', 'String', 'Sparestring2', 117, 'Sparestring2'),
  ('MachineStatusPutOn', 'Int16', 'MachineStatusPutOn', 1000, 'MachineStatusPutOn'),
  ('MachineStatusWorkOn', 'Int16', 'MachineStatusWorkOn', 1001, 'MachineStatusWorkOn'),
  ('MachineStatusAlarm', 'Int16', 'MachineStatusAlarm', 1002, 'MachineStatusAlarm'),
  ('MachineStatusNoPart', 'Int16', 'MachineStatusNoPart', 1003, 'MachineStatusNoPart'),
  ('MachineStatusBlock', 'Int16', 'MachineStatusBlock', 1004, 'MachineStatusBlock'),
  ('MesErrorType', 'Int16', 'MesErrorType', 300, 'MesErrorType'),
  ('NotAllowWork', 'Boolean', 'NotAllowWork', 301, 'NotAllowWork'),
  ('OpNameIsOk', 'Int16', 'OpNameIsOk', 302, 'OpNameIsOk'),
  ('MesWorkFinish', 'Boolean', 'MesWorkFinish', 303, 'MesWorkFinish'),
  ('KanbanErr', 'Boolean', 'KanbanErr', 304, 'KanbanErr'),
  ('ActualTime', 'Int16', 'ActualTime', 305, 'ActualTime'),
  ('BakOpNameIsWork', 'Int16', 'BakOpNameIsWork', 306, 'BakOpNameIsWork'),
  ('CheckMaterial', 'Int16', 'CheckMaterial', 307, 'CheckMaterial'),
  ('FaultCall', 'Int16', 'FaultCall', 308, 'FaultCall'),
  ('FixAllow2', 'Int16', 'FixAllow2', 309, 'FixAllow2'),
  ('FixOK2', 'Int16', 'FixOK2', 310, 'FixOK2'),
  ('FixOver2', 'Int16', 'FixOver2', 311, 'FixOver2'),
  ('IsMES', 'Int16', 'IsMES', 312, 'IsMES'),
  ('MaterialCall', 'Int16', 'MaterialCall', 313, 'MaterialCall'),
  ('NextPushButton', 'Int16', 'NextPushButton', 314, 'NextPushButton'),
  ('Normal', 'Int16', 'Normal', 315, 'Normal'),
  ('OnlineRepair', 'Int16', 'OnlineRepair', 316, 'OnlineRepair'),
  ('OutLineRepair', 'Int16', 'OutLineRepair', 317, 'OutLineRepair'),
  ('PalletMobyReadOver', 'Int16', 'PalletMobyReadOver', 318, 'PalletMobyReadOver'),
  ('PartGoOver', 'Int16', 'PartGoOver', 319, 'PartGoOver'),
  ('PartLoadOver', 'Int16', 'PartLoadOver', 320, 'PartLoadOver'),
  ('PartMoveDirection', 'Int16', 'PartMoveDirection', 321, 'PartMoveDirection'),
  ('PartPalletCodePLC', 'Int16', 'PartPalletCodePLC', 322, 'PartPalletCodePLC'),
  ('PartPalletCodePLCToMES', 'Int16', 'PartPalletCodePLCToMES', 323, 'PartPalletCodePLCToMES'),
  ('PrintBarCode1MES', 'String', 'PrintBarCode1MES', 324, 'PrintBarCode1MES'),
  ('PrintBarCode2MES', 'String', 'PrintBarCode2MES', 325, 'PrintBarCode2MES'),
  ('QualityCall', 'Int16', 'QualityCall', 326, 'QualityCall'),
  ('RepairStatusMES', 'Int16', 'RepairStatusMES', 327, 'RepairStatusMES'),
  ('TargetTime', 'Int16', 'TargetTime', 328, 'TargetTime'),
  ('UnNormal', 'Int16', 'UnNormal', 329, 'UnNormal'),
  ('UpdatePalletOK', 'Boolean', 'UpdatePalletOK', 330, 'UpdatePalletOK'),
  ('WriteShaft2', 'Int16', 'WriteShaft2', 331, 'WriteShaft2'),
  ('QualityData', 'Int16', 'QualityData', 101, 'QualityData'),
  ('QualityDataB', 'Int16', 'QualityDataB', 102, 'QualityDataB'),
  ('QualityGroup', 'Int16', 'QualityGroup', 105, 'QualityGroup');

-- The demo line. OP010 has no plug-in: MIS_BASE and Function handle it.
INSERT INTO `MES_计划BOM_工位与名称` (`工位号`, `站序`, `工位名称`, `MesServerCode`, `MesDll`) VALUES
  ('OP010', 10, '上线工位', '', '');

-- Every station has a tag of every signal type; quality items follow.
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`)
  SELECT s.`站序` * 1000 + y.`变量类型代码`, y.`TagName`, s.`工位号`, y.`变量类型代码`
  FROM `MES_计划BOM_工位与名称` s JOIN `MES_基本变量变量类型代码` y ON y.`变量类型代码` < 1000 AND y.`变量类型代码` NOT IN (101, 102, 105);
INSERT INTO `MES_基本变量_原始数据` (`TagID`, `TagName`, `工位号`, `变量类型代码`, `列位置`, `测量位置`, `测量项目`, `变量特点`, `变量排序`, `理论值`, `上限值`, `下限值`, `测量单位`) VALUES
  (10501, 'QualityData', 'OP010', 101, 1, '缸孔1', '直径', 2, 1, '80.00', '80.05', '79.95', 'mm'),
  (10502, 'QualityData', 'OP010', 101, 2, '缸孔2', '直径', 2, 2, '80.00', '80.05', '79.95', 'mm');
