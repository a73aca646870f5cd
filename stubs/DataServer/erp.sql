-- Schema and seed of the data server stand-in: a small demo company. Column types carry SQL
-- Server names so that Mono.Data.Sqlite fills DataSets with the .NET types the handler casts to.
-- Dates that the handler writes from DateTime.Now in the server's culture are NVARCHAR, since
-- Mono.Data.Sqlite reads a DATETIME column only in ISO form.
CREATE TABLE SYS_TableID (TableName NVARCHAR(100) PRIMARY KEY, LastID INT);

CREATE TABLE FOT_User (UserID INT PRIMARY KEY, UserCode NVARCHAR(50), UserName NVARCHAR(50), Password NVARCHAR(50),
    APPUserPhone NVARCHAR(20), IsDeleted BIT, IsLocked BIT, IsSys BIT);
INSERT INTO FOT_User VALUES (1, 'admin', '店长', '123', '13800000000', 0, 0, 0);
INSERT INTO FOT_User VALUES (2, 'locked', '停用员工', '123', '13800000009', 0, 1, 0);
INSERT INTO FOT_User VALUES (3, 'clerk', '收银员', '123', '13800000003', 0, 0, 0);

CREATE TABLE FOT_Location (LocID INT PRIMARY KEY, LocTypeID INT, LocCode NVARCHAR(20), LocName NVARCHAR(50), ShortName NVARCHAR(50), OrgID INT,
    SAPCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FOT_Location VALUES (1, 1, '001', '总部', '总部', 1, 'S001', 0);
INSERT INTO FOT_Location VALUES (2, 2, '002', '一号店', '一店', 1, 'S002', 0);

CREATE TABLE FOR_LocationUser (UserID INT, LocID INT);
INSERT INTO FOR_LocationUser VALUES (1, 1), (1, 2), (2, 1), (3, 2);

CREATE TABLE FOT_Storage (StoID INT PRIMARY KEY, StoCode NVARCHAR(20), StoName NVARCHAR(50), LocID INT, AreaID INT, RegionID INT, StoTypeID INT,
    CostType INT, CompanyID INT, IsNegativeStock BIT, IsLocked BIT, IsClosed BIT, IsDeleted BIT, IsExportXml BIT, Remark NVARCHAR(200), Is3PL BIT,
    IsLockStock BIT, IsIn BIT, IsOut BIT, LockDate DATETIME, GradeName NVARCHAR(50));
INSERT INTO FOT_Storage (StoID, StoCode, StoName, LocID, IsNegativeStock, IsLocked, IsDeleted) VALUES (1, 'S01', '总仓', 1, 0, 0, 0), (2, 'S02', '一号店仓', 2, 0, 0, 0);
CREATE TABLE FOR_UserStorage (UserID INT, StoID INT, IsOperated BIT);
INSERT INTO FOR_UserStorage VALUES (1, 1, 1), (1, 2, 1);
CREATE TABLE bp_jxc (StoID INT, GCodeID INT, Quantity DECIMAL);
INSERT INTO bp_jxc VALUES (2, 1, 10);

CREATE TABLE FOT_Function (FuncID INT PRIMARY KEY, FuncCode NVARCHAR(50), FuncName NVARCHAR(50), FuncGrade INT, ParentId INT);
INSERT INTO FOT_Function VALUES (1, 'F1', '系统', 1, 0);
INSERT INTO FOT_Function VALUES (100010, 'F100010', '零售管理', 2, 1);
INSERT INTO FOT_Function VALUES (100011, 'F100011', '零售单', 3, 100010);
INSERT INTO FOT_Function VALUES (100012, 'F100012', '零售退货单', 3, 100010);
INSERT INTO FOT_Function VALUES (100020, 'F100020', '库存管理', 2, 1);
INSERT INTO FOT_Function VALUES (100021, 'F100021', '库存盘点', 3, 100020);
INSERT INTO FOT_Function VALUES (100030, 'F100030', '采购管理', 2, 1);
INSERT INTO FOT_Function VALUES (1120010, 'F1120010', '盘点单', 3, 100020);

CREATE TABLE FOT_Role (RoleID INT PRIMARY KEY, RoleName NVARCHAR(50));
INSERT INTO FOT_Role VALUES (1, '店长');
CREATE TABLE FOR_UserRole (UserID INT, RoleID INT);
INSERT INTO FOR_UserRole VALUES (1, 1);
CREATE TABLE FOR_RoleFunction (RoleID INT, FuncID INT);
INSERT INTO FOR_RoleFunction VALUES (1, 100010), (1, 100011), (1, 100012);
CREATE TABLE FOR_UserFunction (UserID INT, FuncID INT);
INSERT INTO FOR_UserFunction VALUES (1, 100020), (1, 100021), (1, 1120010);

CREATE TABLE FOD_Parameter (ParaID INT, LocID INT, ParaCode NVARCHAR(10), ParaName NVARCHAR(50), DefaultValue NVARCHAR(50), IsUse BIT);
INSERT INTO FOD_Parameter VALUES (1, 2, '1001', 'AllowNegativeStock', 'N', 1), (2, 2, '1002', 'RoundAmount', 'Y', 0), (3, 1, '1001', 'AllowNegativeStock', 'Y', 1);

-- Reference lists and their saves
CREATE TABLE FGD_Brand (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), HelpCode NVARCHAR(50), IsDeleted BIT, MakerID INT, MakerDate NVARCHAR(30));
INSERT INTO FGD_Brand (ID, Code, Name, HelpCode, IsDeleted) VALUES (1, 'B01', '自有品牌', 'ZYPP', 0), (2, 'B02', '联名款', 'LMK', 0);
CREATE TABLE BRD_Weather (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), IsDeleted BIT);
INSERT INTO BRD_Weather VALUES (1, '01', '晴', 0), (2, '02', '雨', 0), (3, '03', '雪', 1);
CREATE TABLE FOD_UnitSubType (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), IsDeleted BIT);
INSERT INTO FOD_UnitSubType VALUES (1, '01', '服装供应商', 0);
CREATE TABLE FOT_Pos (PosID INT PRIMARY KEY, LocID INT, PosCode NVARCHAR(20), PosName NVARCHAR(50), PosFullName NVARCHAR(100), Address NVARCHAR(100),
    AreaID INT, RegionID INT, PosTypeID NVARCHAR(10), PosTypeID2 NVARCHAR(10), PosTypeID3 NVARCHAR(10), DefaultStoID INT, CenterStoID NVARCHAR(10),
    LossStoID NVARCHAR(10), VIPID INT, OpenDate DATETIME, CloseDate NVARCHAR(20), IsClosed BIT, IsDeleted BIT, SpentPoint INT, CompanyID INT,
    PosPrinter NVARCHAR(50), PosBillHeader NVARCHAR(100), PosBillBottom NVARCHAR(100), PosBillTemplate NVARCHAR(50), PosBillGoodsTemplate NVARCHAR(50),
    PosBillPayTemplate NVARCHAR(50), RelID NVARCHAR(10), MarketYearlyRent NVARCHAR(10), IsMarket BIT);
INSERT INTO FOT_Pos (PosID, LocID, PosCode, PosName, DefaultStoID, IsClosed, IsDeleted) VALUES (1, 2, 'P01', '一号店收银台', 2, 0, 0);
CREATE TABLE FOT_PosTeam (TeamID INT PRIMARY KEY, TeamName NVARCHAR(50), PosID INT, TeamCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FOT_PosTeam VALUES (1, '早班', 1, '01', 0), (2, '晚班', 1, '02', 0), (3, '中班', 1, '03', 0);
CREATE TABLE FOT_PosPayment (PaymentID INT, PosID INT, PaymentName NVARCHAR(50), IsCredit BIT, ISNoChange BIT, IsUse BIT, IsDeleted BIT);
INSERT INTO FOT_PosPayment VALUES (1, 1, '现金', 0, 0, 1, 0), (2, 1, '储值卡', 0, 1, 1, 0);
CREATE TABLE FOT_PosGuide (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), PosID INT, StoID INT, IsDeleted BIT);
INSERT INTO FOT_PosGuide VALUES (1, 'D01', '导购甲', 1, 2, 0);
CREATE TABLE FOR_PosStorage (PosID INT, StoID INT);
INSERT INTO FOR_PosStorage VALUES (1, 1), (1, 2);
CREATE TABLE FOR_PosUser (PosID INT, UserID INT, guide BIT, Cashier BIT, Staff BIT, Admin BIT, Approve BIT, CancelConfirm BIT, RePrint BIT, Manager BIT,
    [Return] BIT, ModData BIT, CancelSheet BIT, DailyState BIT, CancelDailyState BIT, MinDiscount DECIMAL);
INSERT INTO FOR_PosUser VALUES (1, 1, 1, 1, 0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 50), (1, 3, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 90);

-- Goods: one style in two colours and three sizes, stocked in the shop's storage
CREATE TABLE FGT_GoodsGroup (GoodsGroupID INT PRIMARY KEY, GoodsGroupCode NVARCHAR(20), GoodsGroupName NVARCHAR(50), ColorGroupID INT, FactoryCode NVARCHAR(20),
    Unit NVARCHAR(10), BrandID INT, GSizeGID INT, Price DECIMAL, VIPPrice DECIMAL, IsDeleted BIT, HelpCode NVARCHAR(20), RelID INT, BBTypeID INT, BMTypeID INT,
    BSTypeID INT, SeriesID INT, FabricID INT, DecadeID INT, SeasonID INT, GenderID INT, OnLineDate DATETIME, GoodsStatusID INT);
INSERT INTO FGT_GoodsGroup VALUES (1, 'G001', '短袖T恤', 1, 'F-001', '件', 1, 1, 99, 0, 0, 'DXTX', 2, 1, 1, 1, 1, 1, 1, 1, 1, '2026-03-01', 0);
CREATE TABLE FGD_GoodsColor (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), HelpCode NVARCHAR(20));
INSERT INTO FGD_GoodsColor VALUES (1, '01', '白色', 'BS'), (2, '02', '黑色', 'HS');
CREATE TABLE FGR_GoodsGroupSize (SizeID INT PRIMARY KEY, SizeCode NVARCHAR(10), SizeName NVARCHAR(20), ShowOrder INT, GroupID INT);
INSERT INTO FGR_GoodsGroupSize VALUES (1, 'S', 'S码', 1, 1), (2, 'M', 'M码', 2, 1), (3, 'L', 'L码', 3, 1);
CREATE TABLE FGT_Goods (GoodsID INT PRIMARY KEY, GoodsGroupID INT, ColorID INT, Color NVARCHAR(20), GSizeGID INT, GoodsName NVARCHAR(50), HelpCode NVARCHAR(20), BrandID INT, Price DECIMAL);
INSERT INTO FGT_Goods VALUES (1, 1, 1, '白色', 1, '短袖T恤', 'DXTX', 1, 99), (2, 1, 2, '黑色', 1, '短袖T恤', 'DXTX', 1, 99);
CREATE TABLE FGT_GoodsCode (GCodeID INT PRIMARY KEY, GoodsID INT, GSizeID INT, ShowOrder INT, BarCode NVARCHAR(30), Price DECIMAL);
INSERT INTO FGT_GoodsCode VALUES (1, 1, 1, 1, '6900000000011', 99), (2, 1, 2, 2, '6900000000012', 99), (3, 1, 3, 3, '6900000000013', 99),
    (4, 2, 1, 1, '6900000000021', 99), (5, 2, 2, 2, '6900000000022', 99), (6, 2, 3, 3, '6900000000023', 99);
CREATE TABLE FGT_GoodsCode_StoPrice (GCodeID INT, StoID INT, Price DECIMAL);
CREATE TABLE BP_JXC_New (StoID INT, GCodeID INT, BalQuantity DECIMAL, YLQuantity DECIMAL, BalPrice DECIMAL);
INSERT INTO BP_JXC_New VALUES (2, 1, 5, 0, 40), (2, 2, 8, 1, 40), (2, 3, 3, 0, 40), (2, 4, 6, 0, 40), (2, 5, 7, 0, 40), (2, 6, 2, 0, 40);
CREATE VIEW View_JXC_New AS SELECT StoID, GCodeID, BalQuantity, YLQuantity, BalPrice FROM BP_JXC_New;
CREATE TABLE View_GoodsColorInfo (StoID INT, GoodsGroupID INT, GoodsID INT, ColorID INT, BalPrice DECIMAL, BalQuantity DECIMAL, BuyPrice DECIMAL,
    Price DECIMAL, BuyDiscount DECIMAL, PresetPrice1 DECIMAL);
INSERT INTO View_GoodsColorInfo VALUES (2, 1, 1, 1, 40, 16, 40, 99, 50, 99), (2, 1, 2, 2, 40, 15, 40, 99, 50, 99);
CREATE TABLE GoodsMsgDetail (GoodsGroupID INT, MsgName1 NVARCHAR(100), MsgName2 NVARCHAR(100), MsgName3 NVARCHAR(100), MsgName4 NVARCHAR(100), MsgName5 NVARCHAR(100),
    Msg1MD5 NVARCHAR(100), Msg2MD5 NVARCHAR(100), Msg3MD5 NVARCHAR(100), Msg4MD5 NVARCHAR(100), Msg5MD5 NVARCHAR(100));
INSERT INTO GoodsMsgDetail (GoodsGroupID, MsgName1, Msg1MD5) VALUES (1, 'G001.jpg', 'G001.jpg');
CREATE TABLE FOR_StorageBrand (StoID INT, BrandID INT);
INSERT INTO FOR_StorageBrand VALUES (2, 1);
CREATE TABLE BRT_PromotionRetailSheet (SheetID INT, StatusID INT, BeginDate DATETIME, EndDate DATETIME);
CREATE TABLE BRT_PromotionRetailSheet_Sto (SheetID INT, StoID INT);
CREATE TABLE BRT_PromotionRetailDetail (SheetID INT, DetailID INT, GoodsID INT, NewPrice DECIMAL);

-- Members, value cards and points
CREATE TABLE FCT_VIP (VIPID INT PRIMARY KEY, VIPCode NVARCHAR(20), VIPName NVARCHAR(50), Mobile NVARCHAR(20), Tel NVARCHAR(20), HelpCode NVARCHAR(20),
    LocID INT, OrgID INT, Status INT, IsDeleted BIT, CreateDate DATETIME, Birthday DATETIME);
INSERT INTO FCT_VIP VALUES (1, 'V001', '会员甲', '13911112222', '', 'HYJ', 2, 1, 1, 0, '2026-01-05 10:00:00', '1990-05-01');
CREATE TABLE FCT_Card (CardID INT PRIMARY KEY, VIPID INT, CardTypeID INT, CardCode NVARCHAR(20), CardStatusID INT, IsDeleted BIT);
INSERT INTO FCT_Card VALUES (1, 1, 1, 'C0001', 1, 0);
CREATE TABLE FCD_CardType (ID INT PRIMARY KEY, Name NVARCHAR(50), IsShare BIT);
INSERT INTO FCD_CardType VALUES (1, '普通会员卡', 1);
CREATE TABLE BAT_PosCardRule (CardTypeID INT, PosID INT, Rate DECIMAL, IsEffect BIT);
INSERT INTO BAT_PosCardRule VALUES (1, 1, 0.9, 1);
CREATE TABLE BD_SheetType (ID INT PRIMARY KEY, Name NVARCHAR(50), ismultSto BIT, appusing BIT);
INSERT INTO BD_SheetType VALUES (50010, '零售单', 0, 0), (20010, '盘点单', 1, 1);
CREATE TABLE BP_JF (CardID INT, AccDate DATETIME, SheetCode NVARCHAR(30), SheetTypeID INT, Point DECIMAL, LocID INT);
INSERT INTO BP_JF VALUES (1, '2026-11-01 10:00:00', 'P01-0001', 50010, 30, 2), (1, '2026-11-20 15:30:00', 'P01-0002', 50010, 12, 2);
CREATE TABLE VC_ValueCard (VCID INT PRIMARY KEY, VCCode NVARCHAR(20), SerialNum NVARCHAR(30), ClientName NVARCHAR(50), Balance DECIMAL, DecreaseBalance DECIMAL,
    CardNum NVARCHAR(30), ClientMobile NVARCHAR(20), ClientBirthday DATETIME, ClientCardNo NVARCHAR(30), TypeID INT, SheetLocID INT, SheetDate DATETIME,
    AddBalance DECIMAL, Total DECIMAL, GiftBalance DECIMAL, CardID INT);
INSERT INTO VC_ValueCard VALUES (1, 'VC001', 'SN0001', '会员甲', 500, 0, 'N0001', '13911112222', '1990-05-01', '', 1, 2, '2026-01-05', 500, 500, 0, 1);
CREATE TABLE BD_ValueCardType (ID INT PRIMARY KEY, Name NVARCHAR(50), IsShare BIT);
INSERT INTO BD_ValueCardType VALUES (1, '储值卡', 0);
CREATE TABLE VC_ValueCardFundChange (AccDate NVARCHAR(30), LocID INT, UserID INT, SheetTypeID INT, SheetID NVARCHAR(20), DetailID INT, SheetCode NVARCHAR(30),
    EventName NVARCHAR(50), VCID INT, Balance DECIMAL, AddBalance DECIMAL);
INSERT INTO VC_ValueCardFundChange VALUES ('2026-01-05 10:00:00', 2, 1, 60010, '1', 1, 'VC-0001', '开卡', 1, 500, 500);

-- Point of sale: shifts, sheets and cash reconciliation
CREATE TABLE BRT_PosWorkLog (PosWorkID INT, PosID INT, TeamID INT, WeatherID INT, UserID INT, WorkDate DATETIME, LoginDate DATETIME,
    EndDate NVARCHAR(30), OffWorkDate NVARCHAR(30), IsEnd BIT, HostName NVARCHAR(100), IPAddress NVARCHAR(50));
CREATE TABLE FOR_PosParameters (PosID INT, ParaID INT, ParaValue NVARCHAR(50), DefaultTag NVARCHAR(50), DefaultValue NVARCHAR(50), IsModify BIT);
INSERT INTO FOR_PosParameters VALUES (1, 1, 'Y', '', 'Y', 0);
CREATE TABLE BRT_PosSheet (SheetID INT PRIMARY KEY, SheetCode NVARCHAR(30), SheetDate DATETIME, AccDate DATETIME, SheetLocID INT, StatusID INT, MakerID INT,
    AuditorID INT, PosID INT, TeamID INT, WeatherID INT, CardID INT, StoID INT, SaleModelD INT, IsAcc BIT, Quantity DECIMAL, DiscAmount DECIMAL,
    Amount DECIMAL, RemoveCoin DECIMAL, PayAmount DECIMAL, ChangeAmount DECIMAL, NoChangeAmount DECIMAL, CurrencyAmount DECIMAL, PointsSum DECIMAL,
    PosWorkID INT, PrintCount INT);
CREATE TABLE BRT_PosSheetDetail (DetailID INT, SheetID INT, GCodeID INT, BusiTypeId INT, Price DECIMAL, RefPrice DECIMAL, Quantity DECIMAL,
    Discount DECIMAL, Amount DECIMAL, GuideUserID INT, GuideUserName NVARCHAR(50), ShowOrder INT, Remark NVARCHAR(200), DiscountAmount DECIMAL,
    BalCostPrice DECIMAL, BalCostQuantity DECIMAL, BalCostAmount DECIMAL, DiscountPrice DECIMAL, Points DECIMAL);
CREATE TABLE BRT_PosSheetPay (SheetID INT, DetailID INT, PaymentID INT, PayAmount DECIMAL, ChangeAmount DECIMAL, NoChangeAmount DECIMAL,
    CurrencyAmount DECIMAL, ShowOrder INT, Points DECIMAL, VCSerialNum NVARCHAR(30), PaymentType INT, Param1 NVARCHAR(50), Param2 NVARCHAR(50));
INSERT INTO BRT_PosSheet VALUES (1, 'P01-0001', '2026-11-01', '2026-11-01 10:00:00', 2, 1, 1, 1, 1, 1, 1, 1, 2, 0, 0, 1, 0, 99, 0, 99, 0, 0, 99, 0, 0, 0);
INSERT INTO BRT_PosSheetDetail VALUES (1, 1, 1, 1, 99, 99, 1, 100, 99, 1, '导购甲', 1, '', 0, 40, 1, 40, 99, 0);
INSERT INTO BRT_PosSheetPay VALUES (1, 1, 1, 99, 0, 0, 99, 1, 0, '', 0, '', '');
CREATE TABLE BRT_CashAccSheet (SheetID INT, ShowOrder INT, SheetCode NVARCHAR(30), SheetDate NVARCHAR(20), MakerID INT, TeamID INT, BeginAmount DECIMAL,
    OKAmount DECIMAL, AccAmount DECIMAL, DiffAmount DECIMAL, Remark NVARCHAR(200), IsAcc BIT, IsSaveAmount BIT, AccDate NVARCHAR(30), PrintCount INT);
CREATE TABLE BRT_CashAccDetail (DetailID INT, SheetID INT, PaymentID INT, OKAmount DECIMAL, AccAmount DECIMAL, DiffAmount DECIMAL, ShowOrder INT, Remark NVARCHAR(200));

-- Wholesale: customers and sales sheets by size
CREATE TABLE FOT_RelatedUnit (RelID INT PRIMARY KEY, RelCode NVARCHAR(20), RelName NVARCHAR(50), HelpCode NVARCHAR(20), LocID INT, CSTypeID INT,
    IsShare BIT, IsLocked BIT, IsDeleted BIT, UnitTypeID INT, UnitSubTypeID INT, AreaID INT, RegionID INT, RelFullName NVARCHAR(100), IsClosed BIT,
    LockDate NVARCHAR(30), CloseDate NVARCHAR(30), Remark NVARCHAR(200), OperateType INT, RebatesPercen DECIMAL, MakerID INT, MakerDate NVARCHAR(30));
INSERT INTO FOT_RelatedUnit (RelID, RelCode, RelName, HelpCode, LocID, CSTypeID, IsShare, IsLocked, IsDeleted, UnitTypeID, UnitSubTypeID, AreaID, RegionID, MakerID)
    VALUES (1, 'R01', '华东经销商', 'HDJXS', 2, 1, 0, 0, 0, 1, 1, 1, 1, 1), (2, 'R02', '面料供应商', 'MLGYS', 2, 2, 0, 0, 0, 1, 1, 1, 1, 1),
    (3, 'R03', '总部供应商', 'ZBGYS', 1, 3, 1, 0, 0, 1, 1, 1, 1, 1);
CREATE TABLE FOT_RelatedUnitAddress (AddressID INT PRIMARY KEY, RelID INT, AddressCode NVARCHAR(20), AddressName NVARCHAR(100), Status INT, IsDefault BIT,
    Remark NVARCHAR(200), TaxNum NVARCHAR(30), TaxAddress NVARCHAR(100), Phone NVARCHAR(20), OpenBank NVARCHAR(50), Accounts NVARCHAR(30));
INSERT INTO FOT_RelatedUnitAddress VALUES (1, 1, '1', '上海市长宁路1号', 0, 1, '', '', '', '021-60000001', '', ''), (2, 2, '2', '杭州市纺织路8号', 0, 1, '', '', '', '0571-8000002', '', '');
CREATE TABLE FOT_RelatedUnitContact (ContactID INT PRIMARY KEY, RelID INT, ContactCode NVARCHAR(20), ContactName NVARCHAR(50), Status INT, IsDefault BIT,
    Remark NVARCHAR(200), Tel NVARCHAR(20), PhoneNumber NVARCHAR(20), FinanceTel NVARCHAR(20));
INSERT INTO FOT_RelatedUnitContact VALUES (1, 1, '1', '王经理', 0, 1, '', '13700000001', '13700000001', ''), (2, 2, '2', '李经理', 0, 1, '', '13700000002', '13700000002', '');
CREATE TABLE FOD_Area (ID INT PRIMARY KEY, Name NVARCHAR(50));
INSERT INTO FOD_Area VALUES (1, '华东');
CREATE TABLE FOD_Region (ID INT PRIMARY KEY, Name NVARCHAR(50));
INSERT INTO FOD_Region VALUES (1, '上海');
CREATE TABLE FOD_UnitType (ID INT PRIMARY KEY, CSTypeID INT, UnitTypeID INT);
INSERT INTO FOD_UnitType VALUES (1, 1, 1), (2, 2, 1);
CREATE TABLE FAT_RelAccountType (ID INT PRIMARY KEY, Name NVARCHAR(50), HelpCode NVARCHAR(20), RelTypeID INT, IsPayment BIT);
INSERT INTO FAT_RelAccountType VALUES (1, '货款', 'HK', 2, 1), (2, '预付款', 'YFK', 2, 1);
CREATE TABLE BD_Dict (ID INT, TypeID INT, Code NVARCHAR(20), Name NVARCHAR(50), TypeCode NVARCHAR(20), HelpCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO BD_Dict VALUES (42, 42, 'PresetPrice1', '零售价', '5080003', 'LSJ', 0), (43, 43, 'PresetPrice2', '批发价', '5080003', 'PFJ', 0),
    (0, 0, '0', '全部', '20020', 'QB', 0), (1, 1, '1', '品牌', '20020', 'PP', 0), (2, 2, '2', '供应商', '20020', 'GYS', 0), (3, 3, '3', '大类', '20020', 'DL', 0),
    (51, 51, 'GoodsGroupCode', '款号', '100025002', 'KH', 0), (52, 52, 'BarCode', '条码', '100025002', 'TM', 0),
    (61, 61, 'Quantity', '数量', '100025003', 'SL', 0), (62, 62, 'Amount', '金额', '100025003', 'JE', 0);
CREATE TABLE BVT_RecCurtAccDetail (ID INT PRIMARY KEY, SheetLocID INT, RelID INT, AmountSum DECIMAL, AccDate DATETIME, SheetTypeID INT, SheetCode NVARCHAR(30),
    DebitAmount DECIMAL, CreditAmount DECIMAL);
INSERT INTO BVT_RecCurtAccDetail VALUES (1, 2, 1, 1200, '2026-11-02 09:00:00', 20010, 'XS-0001', 1200, 0);
CREATE TABLE BPT_PayCurtAccDetail (ID INT PRIMARY KEY, SheetLocID INT, RelID INT, AmountSum DECIMAL, AccDate DATETIME, SheetTypeID INT, SheetCode NVARCHAR(30),
    DebitAmount DECIMAL, CreditAmount DECIMAL);
INSERT INTO BPT_PayCurtAccDetail VALUES (1, 2, 2, 800, '2026-11-03 09:00:00', 10010, 'CG-0001', 0, 800), (2, 2, 2, 500, '2026-11-10 09:00:00', 15030, 'FK-0001', 300, 0);
CREATE TABLE BDT_SaleSendSizeSheet (SheetID INT PRIMARY KEY, SheetCode NVARCHAR(30), SheetDate DATETIME, PeriodDate DATETIME, AccDate DATETIME,
    MakerID INT, AuditorID INT, SheetLocID INT, StatusID INT, RelID INT, AddressName NVARCHAR(100), ContactName NVARCHAR(50), StoID INT,
    PriceTypeID INT, SaleTypeID INT, BankAccName NVARCHAR(50), ThisRecMoney DECIMAL, ReduMoney DECIMAL, RelTypeID INT, OtherCost DECIMAL,
    Quantity DECIMAL, Amount DECIMAL, Remark NVARCHAR(200), LogisticsStatusID INT, IsConfirm BIT, IsComplete BIT, GuideUserID INT,
    BeforRecAmount DECIMAL, AfterRecAmount DECIMAL);
CREATE TABLE BDT_SaleSendSizeDetail (DetailID INT, SheetID INT, Price DECIMAL, Discount DECIMAL, GoodsGroupID INT, ColorID INT, SizeGroupID INT,
    F1 DECIMAL, F2 DECIMAL, F3 DECIMAL, F4 DECIMAL, F5 DECIMAL, F6 DECIMAL, F7 DECIMAL, F8 DECIMAL, F9 DECIMAL, F10 DECIMAL, F11 DECIMAL, F12 DECIMAL, F13 DECIMAL, F14 DECIMAL, F15 DECIMAL, F16 DECIMAL, F17 DECIMAL, F18 DECIMAL, F19 DECIMAL, F20 DECIMAL, Quantity DECIMAL, ShowOrder INT, BalPrice DECIMAL, BalQuantity DECIMAL, BuyPrice DECIMAL, Remark NVARCHAR(200));
CREATE TABLE BDT_SaleSendSizeSheet_Pay (SheetID INT, DetailID INT, PaymentID INT, PayAmount DECIMAL, ChangeAmount DECIMAL, NoChangeAmount DECIMAL, CurrencyAmount DECIMAL);
INSERT INTO BDT_SaleSendSizeSheet (SheetID, SheetCode, SheetDate, AccDate, MakerID, AuditorID, SheetLocID, StatusID, RelID, StoID, PriceTypeID, Quantity, Amount, GuideUserID)
    VALUES (1, 'XS-0001', '2025-12-20', '2025-12-20 10:00:00', 1, 1, 2, 1, 1, 2, 42, 2, 198, 1);
INSERT INTO BDT_SaleSendSizeDetail (DetailID, SheetID, Price, Discount, GoodsGroupID, ColorID, SizeGroupID, F1, F2, Quantity, ShowOrder, BalPrice, BalQuantity, BuyPrice)
    VALUES (1, 1, 99, 100, 1, 1, 1, 1, 1, 2, 1, 40, 16, 40);
CREATE TABLE BDT_SaleReturnSizeSheet (SheetID INT PRIMARY KEY, SheetCode NVARCHAR(30), SheetDate DATETIME, PeriodDate DATETIME, AccDate DATETIME,
    MakerID INT, AuditorID INT, SheetLocID INT, StatusID INT, RelID INT, AddressName NVARCHAR(100), ContactName NVARCHAR(50), StoID INT, SaleTypeID INT,
    ThisRecMoney DECIMAL, ReduMoney DECIMAL, OtherCost DECIMAL, Quantity DECIMAL, Amount DECIMAL, Remark NVARCHAR(200), LogisticsStatusID INT, IsConfirm BIT,
    IsComplete BIT, RelTypeID INT, GuideUserID INT, BeforRecAmount DECIMAL, AfterRecAmount DECIMAL);
CREATE TABLE BDT_SaleReturnSizeDetail (DetailID INT, SheetID INT, Price DECIMAL, Discount DECIMAL, GoodsGroupID INT, ColorID INT, SizeGroupID INT,
    F1 DECIMAL, F2 DECIMAL, F3 DECIMAL, F4 DECIMAL, F5 DECIMAL, F6 DECIMAL, F7 DECIMAL, F8 DECIMAL, F9 DECIMAL, F10 DECIMAL, F11 DECIMAL, F12 DECIMAL, F13 DECIMAL, F14 DECIMAL, F15 DECIMAL, F16 DECIMAL, F17 DECIMAL, F18 DECIMAL, F19 DECIMAL, F20 DECIMAL, Quantity DECIMAL, ShowOrder INT, BalPrice DECIMAL, BalQuantity DECIMAL, Remark NVARCHAR(200));
INSERT INTO BDT_SaleReturnSizeSheet (SheetID, SheetCode, SheetDate, AccDate, MakerID, AuditorID, SheetLocID, StatusID, RelID, StoID, Quantity, Amount, GuideUserID)
    VALUES (1, 'XT-0001', '2026-01-10', '2026-01-10 10:00:00', 1, 1, 2, 1, 1, 2, 1, 99, 1);
INSERT INTO BDT_SaleReturnSizeDetail (DetailID, SheetID, Price, Discount, GoodsGroupID, ColorID, SizeGroupID, F1, Quantity, ShowOrder, BalPrice, BalQuantity)
    VALUES (1, 1, 99, 100, 1, 1, 1, 1, 1, 1, 40, 16);
CREATE TABLE BDT_SalePriceDiffSheet (SheetID INT PRIMARY KEY, StoID INT, RelID INT, StatusID INT, AccDate DATETIME);
CREATE TABLE BDT_SalePriceDiffDetail (SheetID INT, GoodsGroupID INT, ColorID INT, NewPrice DECIMAL, NewDiscount DECIMAL, BalPrice DECIMAL);

-- Scanning and stock-taking
CREATE TABLE ScanBarCodeInfo (ID INTEGER PRIMARY KEY AUTOINCREMENT, UserID INT, BarCode NVARCHAR(30), Num INT, IsCommit BIT, SheetType NVARCHAR(10),
    StoID NVARCHAR(10), CreateDate DATETIME, Remark NVARCHAR(200));
CREATE TABLE FOR_LocationStorage (LocID INT, StoID INT, IsOperated BIT);
INSERT INTO FOR_LocationStorage VALUES (1, 1, 1), (2, 2, 1);
CREATE TABLE FOR_UserBrand (UserID INT, braid INT);
INSERT INTO FOR_UserBrand VALUES (1, 1);
CREATE TABLE FGD_BrandBigType (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), HelpCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FGD_BrandBigType VALUES (1, 'T', '上装', 'SZ', 0), (2, 'P', '下装', 'XZ', 0), (3, 'X', '旧分类', 'JFL', 1);
CREATE TABLE FGD_BrandMidType (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), HelpCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FGD_BrandMidType VALUES (1, 'T1', 'T恤', 'TX', 0), (2, 'T2', '衬衫', 'CS', 0);
CREATE TABLE FGD_BrandSmallType (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), HelpCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FGD_BrandSmallType VALUES (1, 'T11', '短袖T恤', 'DXTX', 0), (2, 'T12', '长袖T恤', 'CXTX', 0);
CREATE TABLE FGD_SeriesType (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), HelpCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FGD_SeriesType VALUES (1, 'S1', '基础款', 'JCK', 0), (2, 'S2', '休闲款', 'XXK', 0);
CREATE TABLE FGT_Fabric (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), HelpCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FGT_Fabric VALUES (1, 'M1', '纯棉', 'CM', 0), (2, 'M2', '涤纶', 'DL', 0);
CREATE TABLE FGD_DecadeType (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), HelpCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FGD_DecadeType VALUES (1, '2026', '2026年', '2026N', 0), (2, '2025', '2025年', '2025N', 0);
CREATE TABLE FGD_SeasonType (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), HelpCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FGD_SeasonType VALUES (1, 'X', '夏季', 'XJ', 0), (2, 'D', '冬季', 'DJ', 0);
CREATE TABLE FOD_Warehouse (ID INT PRIMARY KEY, Code NVARCHAR(20), Name NVARCHAR(50), StoID INT, HelpCode NVARCHAR(20), IsDeleted BIT);
INSERT INTO FOD_Warehouse VALUES (1, 'A01', 'A区货架', 2, 'AQHJ', 0);
CREATE TABLE WarehouseGoodsGroup (StoID INT, GoodsGroupID INT, WarehouseID INT);
INSERT INTO WarehouseGoodsGroup VALUES (2, 1, 1);
CREATE VIEW View_ArchiveGoodsCode AS SELECT gc.GCodeID, gc.BarCode, gc.GoodsID, gg.GoodsGroupID, gg.GoodsGroupCode, gg.GoodsGroupName, g.ColorID, g.Color ColorName,
    gc.GSizeID SizeID, z.SizeCode, z.SizeName, z.ShowOrder SizeShowOrder, gg.RelID, gg.BrandID, gg.GoodsStatusID, gc.Price FROM FGT_GoodsCode gc
    LEFT JOIN FGT_Goods g ON g.GoodsID = gc.GoodsID LEFT JOIN FGT_GoodsGroup gg ON gg.GoodsGroupID = g.GoodsGroupID LEFT JOIN FGR_GoodsGroupSize z ON z.SizeID = gc.GSizeID;
CREATE TABLE FOT_LockStock (StoID INT, LockDate DATETIME);
INSERT INTO FOT_LockStock VALUES (2, '2026-01-01 08:00:00');
CREATE TABLE FOT_LockSheet (SheetID INT, StoID INT, LockDate DATETIME);
INSERT INTO FOT_LockSheet VALUES (1, 2, '2026-01-01 08:00:00');
CREATE TABLE FOT_LockDetail (SheetID INT, GCodeID INT, Quantity DECIMAL);
INSERT INTO FOT_LockDetail VALUES (1, 1, 5), (1, 2, 8), (1, 3, 3), (1, 4, 6), (1, 5, 7), (1, 6, 2);
CREATE TABLE BST_InventoryAdjustSheet (SheetID INT PRIMARY KEY, SheetCode NVARCHAR(30), SheetDate DATETIME, MakerID INT, SheetLocID INT, DefaultStoID INT,
    StatusID INT, RangeType NVARCHAR(20), LockSheetID INT, AppType INT, AccDate DATETIME, AuditorID INT);
CREATE TABLE BST_InventoryAdjustDetail (DetailID INT, SheetID INT, GCodeID INT, Price DECIMAL, OldQuantity DECIMAL, NewQuantity DECIMAL, StoID INT,
    ShowOrder INT, LockQuantity DECIMAL, DiffQuantity DECIMAL, BalCostPrice DECIMAL, BalCostQuantity DECIMAL, BalCostAmount DECIMAL, BalPrice DECIMAL, WarehouseID INT);
CREATE TABLE BST_InventoryAdjustRange1 (SheetID INT, TypeID INT);
CREATE TABLE BST_InventoryAdjustRange2 (SheetID INT, TypeID INT);
CREATE TABLE ScanContext (TZSheetID INT, GCodeID INT, Quantity DECIMAL, DiffQuantity DECIMAL, MakerID INT, StatusID INT DEFAULT 0, ShowOrder INT, AuditorID INT);
CREATE VIEW View_GoodsCode AS SELECT gc.GCodeID, gc.BarCode, gc.Price, gg.Price CostPrice, gg.GoodsGroupID, gg.GoodsGroupName, g.ColorID, g.Color,
    gc.GSizeID, z.SizeName GSName FROM FGT_GoodsCode gc LEFT JOIN FGT_Goods g ON g.GoodsID = gc.GoodsID
    LEFT JOIN FGT_GoodsGroup gg ON gg.GoodsGroupID = g.GoodsGroupID LEFT JOIN FGR_GoodsGroupSize z ON z.SizeID = gc.GSizeID;
CREATE VIEW V_SearchBST_InventoryAdjustSheet AS SELECT a.SheetID, a.SheetCode, a.SheetDate, a.MakerID, u.UserName MakerName, a.RangeType,
    substr(a.RangeType, 1, instr(a.RangeType, ',') - 1) RT1, substr(a.RangeType, instr(a.RangeType, ',') + 1) RT2, l.LockDate, a.DefaultStoID StoID,
    s.StoName, a.StatusID, CASE a.StatusID WHEN 0 THEN '活动' WHEN 2 THEN '已取消' WHEN 4 THEN '过帐发出' WHEN 5 THEN '撤消过帐发出' ELSE '已过账' END StatusName, a.AppType
    FROM BST_InventoryAdjustSheet a LEFT JOIN FOT_User u ON u.UserID = a.MakerID LEFT JOIN FOT_Storage s ON s.StoID = a.DefaultStoID
    LEFT JOIN FOT_LockSheet l ON l.SheetID = a.LockSheetID;
CREATE VIEW V_CashAccSheet AS SELECT s.SheetID, p.PosName, s.IsAcc, s.IsSaveAmount, s.SheetDate, s.TeamID, t.TeamName, s.MakerID, u.UserName MakerName,
    s.AccDate, s.OKAmount, s.AccAmount, s.DiffAmount FROM BRT_CashAccSheet s LEFT JOIN FOT_PosTeam t ON t.TeamID = s.TeamID
    LEFT JOIN FOT_Pos p ON p.PosID = t.PosID LEFT JOIN FOT_User u ON u.UserID = s.MakerID;
CREATE VIEW V_CashAccDetail AS SELECT d.SheetID, d.PaymentID, pp.PaymentName, d.OKAmount, d.AccAmount, d.DiffAmount, d.ShowOrder FROM BRT_CashAccDetail d
    LEFT JOIN BRT_CashAccSheet s ON s.SheetID = d.SheetID LEFT JOIN FOT_PosTeam t ON t.TeamID = s.TeamID
    LEFT JOIN FOT_PosPayment pp ON pp.PaymentID = d.PaymentID AND pp.PosID = t.PosID;

-- Purchasing: receipts and returns by size
CREATE TABLE BBT_BuyReceiveSizeSheet (SheetID INT PRIMARY KEY, SheetCode NVARCHAR(30), SheetDate DATETIME, PeriodDate DATETIME, AccDate DATETIME,
    MakerID INT, AuditorID INT, SheetLocID INT, StatusID INT, LogisticsStatusID INT, SaleTypeID INT, MonthID INT, RelContactName NVARCHAR(50), IsConfirm BIT,
    IsComplete BIT, Remark NVARCHAR(200), RelID INT, RelAddressName NVARCHAR(100), InvAmount DECIMAL, CancelAmount DECIMAL, Quantity DECIMAL, Amount DECIMAL,
    PrintCount INT, ConfirmRemark NVARCHAR(200), SheetPropertyID INT, CertID INT, StoID INT, RelAccTypeID INT, RelTypeID INT, GradeName NVARCHAR(50), RemoveCoin DECIMAL);
CREATE TABLE BBT_BuyReceiveSizeDetail (DetailID INT, SheetID INT, BuyPrice DECIMAL, CostPrice DECIMAL, BuyDiscount DECIMAL, GoodsGroupID INT, ColorID INT, SizeGroupID INT,
    F1 DECIMAL, F2 DECIMAL, F3 DECIMAL, F4 DECIMAL, F5 DECIMAL, F6 DECIMAL, F7 DECIMAL, F8 DECIMAL, F9 DECIMAL, F10 DECIMAL, F11 DECIMAL, F12 DECIMAL, F13 DECIMAL, F14 DECIMAL, F15 DECIMAL, F16 DECIMAL, F17 DECIMAL, F18 DECIMAL, F19 DECIMAL, F20 DECIMAL, Quantity DECIMAL, ShowOrder INT, RefSheetID INT, RefDetailID INT, RefSheetTypeID INT, RefSheetCode NVARCHAR(30), RefCount DECIMAL, RefQuantity DECIMAL,
    InvQuantity DECIMAL, BalCostPrice DECIMAL, BalCostQuantity DECIMAL, BalCostAmount DECIMAL, RelID INT, BalQuantity DECIMAL, Price DECIMAL,
    Remark NVARCHAR(200), DomainID INT, OldStoID INT, OldPrice DECIMAL, WarehouseID INT);
INSERT INTO BBT_BuyReceiveSizeSheet (SheetID, SheetCode, SheetDate, AccDate, MakerID, AuditorID, SheetLocID, StatusID, RelID, StoID, RelAccTypeID, Quantity, Amount)
    VALUES (1, 'CG-0001', '2026-11-03', '2026-11-03 09:00:00', 1, 1, 2, 1, 2, 2, 1, 20, 800);
INSERT INTO BBT_BuyReceiveSizeDetail (DetailID, SheetID, BuyPrice, CostPrice, BuyDiscount, GoodsGroupID, ColorID, SizeGroupID, F1, F2, F3, Quantity, ShowOrder, BalCostPrice, BalQuantity, Price)
    VALUES (1, 1, 40, 40, 100, 1, 1, 1, 5, 10, 5, 20, 1, 40, 16, 99);
CREATE TABLE BBT_BuyReturnSizeSheet (SheetID INT PRIMARY KEY, SheetCode NVARCHAR(30), SheetDate DATETIME, PeriodDate DATETIME, AccDate DATETIME,
    MakerID INT, AuditorID INT, SheetLocID INT, StatusID INT, LogisticsStatusID INT, SaleTypeID INT, MonthID INT, RelContactName NVARCHAR(50), IsConfirm BIT,
    IsComplete BIT, Remark NVARCHAR(200), RelID INT, RelAddressName NVARCHAR(100), InvAmount DECIMAL, CancelAmount DECIMAL, Quantity DECIMAL, Amount DECIMAL,
    PrintCount INT, ConfirmRemark NVARCHAR(200), SheetPropertyID INT, CertID INT, StoID INT, RelAccTypeID INT, RelTypeID INT);
CREATE TABLE BBT_BuyReturnSizeDetail (DetailID INT, SheetID INT, BuyPrice DECIMAL, CostPrice DECIMAL, BuyDiscount DECIMAL, GoodsGroupID INT, ColorID INT, SizeGroupID INT,
    F1 DECIMAL, F2 DECIMAL, F3 DECIMAL, F4 DECIMAL, F5 DECIMAL, F6 DECIMAL, F7 DECIMAL, F8 DECIMAL, F9 DECIMAL, F10 DECIMAL, F11 DECIMAL, F12 DECIMAL, F13 DECIMAL, F14 DECIMAL, F15 DECIMAL, F16 DECIMAL, F17 DECIMAL, F18 DECIMAL, F19 DECIMAL, F20 DECIMAL, Quantity DECIMAL, ShowOrder INT, RefSheetID INT, RefDetailID INT, RefSheetTypeID INT, RefSheetCode NVARCHAR(30), RefCount DECIMAL, RefQuantity DECIMAL,
    InvQuantity DECIMAL, BalCostPrice DECIMAL, BalCostQuantity DECIMAL, BalCostAmount DECIMAL, RelID INT, BalQuantity DECIMAL, Price DECIMAL,
    Remark NVARCHAR(200), DomainID INT, OldStoID INT, OldPrice DECIMAL, WarehouseID INT);
INSERT INTO BBT_BuyReturnSizeSheet (SheetID, SheetCode, SheetDate, AccDate, MakerID, AuditorID, SheetLocID, StatusID, RelID, StoID, RelAccTypeID, Quantity, Amount)
    VALUES (1, 'CT-0001', '2026-11-05', '2026-11-05 09:00:00', 1, 1, 2, 1, 2, 2, 1, 2, 80);
INSERT INTO BBT_BuyReturnSizeDetail (DetailID, SheetID, BuyPrice, CostPrice, BuyDiscount, GoodsGroupID, ColorID, SizeGroupID, F2, Quantity, ShowOrder, BalCostPrice, BalQuantity, Price)
    VALUES (1, 1, 40, 40, 100, 1, 2, 1, 2, 2, 1, 40, 15, 99);

-- Reports the app reads through GetReportData / GetReportData1 ("tbl")
CREATE VIEW View_AppStockDetail AS SELECT j.StoID, s.StoName, a.BarCode, a.GCodeID, a.GoodsGroupID, a.GoodsGroupCode, a.GoodsGroupName, a.ColorName, a.SizeName,
    gg.BrandID, gg.RelID, gg.BBTypeID, gg.BMTypeID, gg.BSTypeID, gg.SeriesID, gg.FabricID, gg.DecadeID, gg.SeasonID, gg.GenderID, j.BalQuantity Quantity,
    j.BalPrice, j.BalQuantity * j.BalPrice BalAmount, a.Price, j.BalQuantity * a.Price Amount FROM BP_JXC_New j
    INNER JOIN View_ArchiveGoodsCode a ON a.GCodeID = j.GCodeID LEFT JOIN FGT_GoodsGroup gg ON gg.GoodsGroupID = a.GoodsGroupID LEFT JOIN FOT_Storage s ON s.StoID = j.StoID;
CREATE VIEW CustomReport_AppSaleDetail AS SELECT s.SheetID, d.DetailID, s.SheetCode, s.SheetDate, s.AccDate, s.SheetLocID, s.StatusID, s.StoID, t.StoName, s.RelID, r.RelName,
    d.GoodsGroupID, gg.GoodsGroupCode, gg.GoodsGroupName, d.ColorID, c.Name ColorName, d.Quantity, d.Price, d.Discount, d.Quantity * d.Price * d.Discount / 100 Amount
    FROM BDT_SaleSendSizeDetail d INNER JOIN BDT_SaleSendSizeSheet s ON s.SheetID = d.SheetID LEFT JOIN FOT_Storage t ON t.StoID = s.StoID
    LEFT JOIN FOT_RelatedUnit r ON r.RelID = s.RelID LEFT JOIN FGT_GoodsGroup gg ON gg.GoodsGroupID = d.GoodsGroupID LEFT JOIN FGD_GoodsColor c ON c.ID = d.ColorID;
CREATE VIEW CustomReport_AppSaleBalprice AS SELECT v.*, d.BalPrice, d.Quantity * d.BalPrice BalAmount, v.Amount - d.Quantity * d.BalPrice Profit
    FROM CustomReport_AppSaleDetail v INNER JOIN BDT_SaleSendSizeDetail d ON d.SheetID = v.SheetID AND d.DetailID = v.DetailID;
CREATE VIEW CustomReport_AppPosSheetDetail AS SELECT s.SheetID, s.SheetCode, s.SheetDate, s.AccDate, s.SheetLocID, s.StatusID, s.PosID, p.PosName, s.StoID,
    v.BarCode, v.GoodsGroupID, v.GoodsGroupName, v.Color ColorName, v.GSName SizeName, d.GuideUserName, d.Quantity, d.Price, d.Discount, d.Amount, d.BalCostPrice,
    d.BalCostAmount FROM BRT_PosSheetDetail d INNER JOIN BRT_PosSheet s ON s.SheetID = d.SheetID LEFT JOIN FOT_Pos p ON p.PosID = s.PosID
    LEFT JOIN View_GoodsCode v ON v.GCodeID = d.GCodeID;
CREATE VIEW CustomReport_AppPosBalprice AS SELECT *, Amount - BalCostAmount Profit FROM CustomReport_AppPosSheetDetail;
CREATE VIEW V_BPT_PayCurtAccDetail AS SELECT a.ID, a.SheetLocID, a.RelID, r.RelName, a.AccDate, a.SheetTypeID, a.SheetCode, a.DebitAmount, a.CreditAmount, a.AmountSum
    FROM BPT_PayCurtAccDetail a LEFT JOIN FOT_RelatedUnit r ON r.RelID = a.RelID;
CREATE VIEW V_BVT_RecCurtAccDetail AS SELECT a.ID, a.SheetLocID, a.RelID, r.RelName, a.AccDate, a.SheetTypeID, a.SheetCode, a.DebitAmount, a.CreditAmount, a.AmountSum
    FROM BVT_RecCurtAccDetail a LEFT JOIN FOT_RelatedUnit r ON r.RelID = a.RelID;
