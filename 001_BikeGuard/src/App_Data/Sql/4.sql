-- BikeGuard schema (version 4) and the data the code expects; statements separated as Updater splits them
CREATE TABLE [BikeForks] (
    [IDBikeFork] INTEGER PRIMARY KEY AUTOINCREMENT,
    [NameFork] nvarchar(100) COLLATE NOCASE
)
/*GO*/
CREATE TABLE [BikeGears] (
    [IDGear] INTEGER PRIMARY KEY AUTOINCREMENT,
    [NameGear] nvarchar(100) COLLATE NOCASE
)
/*GO*/
CREATE TABLE [Bikes] (
    [IDBike] INTEGER PRIMARY KEY AUTOINCREMENT,
    [RegDate] datetime NOT NULL,
    [IDUser] int NOT NULL,
    [CodeMicroPoint] nvarchar(50) COLLATE NOCASE,
    [IDBikeState] tinyint NOT NULL,
    [IDBikeType] int NOT NULL,
    [FrameNumber] nvarchar(50) COLLATE NOCASE,
    [YearMade] int,
    [Condition] nvarchar(2000) COLLATE NOCASE,
    [IDManufacturer] int NOT NULL,
    [Color] nvarchar(50) COLLATE NOCASE,
    [IDGear] int,
    [IDBikeFork] int,
    [Description] ntext COLLATE NOCASE,
    [DateBuy] datetime,
    [IDVendor] int,
    [Invoice] nvarchar(40) COLLATE NOCASE,
    [Note] nvarchar(1000) COLLATE NOCASE,
    [IDOwner] int NOT NULL,
    [RegNumber] int NOT NULL,
    [IDBikeBrake] tinyint,
    [IDBikeFrame] int,
    [Gender] tinyint,
    [IDBikeSize] int,
    [RegPlace] nvarchar(250) COLLATE NOCASE,
    [QrCode] nvarchar(100) COLLATE NOCASE,
    [TechCondition] nvarchar(100) COLLATE NOCASE,
    [OwnersCount] tinyint,
    [TechConditionDesc] nvarchar(500) COLLATE NOCASE,
    [CodeType] nvarchar(30) COLLATE NOCASE,
    [StateCentral] tinyint NOT NULL,
    [DateCentral] datetime,
    [KindCode] nvarchar(20) COLLATE NOCASE NOT NULL,
    [Width] numeric(18,2),
    [Price] numeric(18,2),
    [DateCreate] datetime,
    FOREIGN KEY ([IDOwner]) REFERENCES [Owners]([IDOwner]),
    FOREIGN KEY ([IDVendor]) REFERENCES [Owners]([IDOwner]),
    FOREIGN KEY ([IDUser]) REFERENCES [Users]([IDUser]),
    FOREIGN KEY ([IDBikeState]) REFERENCES [BikeStates]([IDBikeState]),
    FOREIGN KEY ([IDBikeType]) REFERENCES [BikeTypes]([IDBikeType]),
    FOREIGN KEY ([IDManufacturer]) REFERENCES [Manufacturers]([IDManufacturer]),
    FOREIGN KEY ([IDGear]) REFERENCES [BikeGears]([IDGear]),
    FOREIGN KEY ([IDBikeFork]) REFERENCES [BikeForks]([IDBikeFork]),
    FOREIGN KEY ([IDBikeBrake]) REFERENCES [BikeBrakes]([IDBikeBrake]),
    FOREIGN KEY ([IDBikeFrame]) REFERENCES [BikeFrames]([IDBikeFrame]),
    FOREIGN KEY ([IDBikeSize]) REFERENCES [BikeSizes]([IDBikeSize]),
    FOREIGN KEY ([KindCode]) REFERENCES [KindCodes]([KindCode]),
    FOREIGN KEY ([CodeType]) REFERENCES [CodeTypes]([CodeType])
)
/*GO*/
CREATE TABLE [BikeStates] (
    [IDBikeState] tinyint NOT NULL PRIMARY KEY,
    [StateText] nvarchar(100) COLLATE NOCASE NOT NULL
)
/*GO*/
CREATE TABLE [BikeTypes] (
    [IDBikeType] INTEGER PRIMARY KEY AUTOINCREMENT,
    [NameType] nvarchar(100) COLLATE NOCASE NOT NULL,
    [KindCode] nvarchar(20) COLLATE NOCASE NOT NULL,
    FOREIGN KEY ([KindCode]) REFERENCES [KindCodes]([KindCode])
)
/*GO*/
CREATE TABLE [Manufacturers] (
    [IDManufacturer] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] nvarchar(100) COLLATE NOCASE NOT NULL
)
/*GO*/
CREATE TABLE [Owners] (
    [IDOwner] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Name] nvarchar(100) COLLATE NOCASE,
    [Surname] nvarchar(100) COLLATE NOCASE,
    [FirmName] nvarchar(100) COLLATE NOCASE,
    [Firm] bit NOT NULL,
    [Active] bit NOT NULL,
    [DateBirthday] datetime,
    [NumberBirthday] nvarchar(20) COLLATE NOCASE,
    [IdentityCard] nvarchar(50) COLLATE NOCASE,
    [CIN] nvarchar(20) COLLATE NOCASE,
    [City] nvarchar(100) COLLATE NOCASE,
    [Street] nvarchar(100) COLLATE NOCASE,
    [Phone] nvarchar(50) COLLATE NOCASE,
    [Email] nvarchar(150) COLLATE NOCASE,
    [Zip] nvarchar(20) COLLATE NOCASE,
    [IDCountry] int,
    FOREIGN KEY ([IDCountry]) REFERENCES [Countries]([IDCountry])
)
/*GO*/
CREATE TABLE [Steals] (
    [IDSteal] INTEGER PRIMARY KEY AUTOINCREMENT,
    [DateStael] datetime NOT NULL,
    [IDBike] int NOT NULL,
    [PlaceSteal] nvarchar(250) COLLATE NOCASE,
    [DateOut] datetime NOT NULL,
    [ReasonOut] nvarchar(500) COLLATE NOCASE,
    [Note] nvarchar(1000) COLLATE NOCASE,
    FOREIGN KEY ([IDBike]) REFERENCES [Bikes]([IDBike]) ON DELETE CASCADE
)
/*GO*/
CREATE TABLE [Users] (
    [IDUser] INTEGER PRIMARY KEY AUTOINCREMENT,
    [UserName] nvarchar(50) COLLATE NOCASE NOT NULL,
    [Password] nvarchar(100) NOT NULL,
    [Active] bit NOT NULL,
    [NameUser] nvarchar(100) COLLATE NOCASE,
    [SurnameUser] nvarchar(100) COLLATE NOCASE,
    [AllowEdit] bit NOT NULL,
    [IsAdmin] bit,
    [Email] nvarchar(150) COLLATE NOCASE
)
/*GO*/
CREATE TABLE [Photos] (
    [IDPhoto] INTEGER PRIMARY KEY AUTOINCREMENT,
    [IDBike] int NOT NULL,
    [Data] image,
    [ContentType] nvarchar(50) COLLATE NOCASE,
    [Index] nvarchar(10) COLLATE NOCASE,
    [Note] nvarchar(1000) COLLATE NOCASE,
    [FileNameImage] nvarchar(250) COLLATE NOCASE,
    [HashImage] nvarchar(100) COLLATE NOCASE,
    FOREIGN KEY ([IDBike]) REFERENCES [Bikes]([IDBike]) ON DELETE CASCADE
)
/*GO*/
CREATE TABLE [BikeBrakes] (
    [IDBikeBrake] tinyint NOT NULL PRIMARY KEY,
    [BrakeName] nvarchar(100) COLLATE NOCASE
)
/*GO*/
CREATE TABLE [BikeFrames] (
    [IDBikeFrame] INTEGER PRIMARY KEY AUTOINCREMENT,
    [NameFrame] nvarchar(100) COLLATE NOCASE,
    [KindCode] nvarchar(20) COLLATE NOCASE,
    FOREIGN KEY ([KindCode]) REFERENCES [KindCodes]([KindCode])
)
/*GO*/
CREATE TABLE [BikeSizes] (
    [IDBikeSize] INTEGER PRIMARY KEY AUTOINCREMENT,
    [NameSize] nvarchar(100) COLLATE NOCASE
)
/*GO*/
CREATE TABLE [StateProps] (
    [IDStateProp] INTEGER PRIMARY KEY AUTOINCREMENT,
    [IDBike] int NOT NULL,
    [DateEvent] datetime NOT NULL,
    [Place] nvarchar(250) COLLATE NOCASE,
    [Reported] tinyint NOT NULL,
    [IDuser] int NOT NULL,
    [Desc] nvarchar(2000) COLLATE NOCASE,
    [RegToPolice] bit,
    FOREIGN KEY ([IDBike]) REFERENCES [Bikes]([IDBike]) ON DELETE CASCADE,
    FOREIGN KEY ([IDuser]) REFERENCES [Users]([IDUser])
)
/*GO*/
CREATE TABLE [Sync] (
    [IDSync] INTEGER PRIMARY KEY AUTOINCREMENT,
    [GuidBatch] nvarchar(50) COLLATE NOCASE,
    [DateCreate] datetime NOT NULL
)
/*GO*/
CREATE TABLE [Logs] (
    [IDLog] INTEGER PRIMARY KEY AUTOINCREMENT,
    [DateCreate] datetime NOT NULL,
    [LogLevel] tinyint NOT NULL,
    [Event] nvarchar(50) COLLATE NOCASE NOT NULL,
    [Msg] ntext COLLATE NOCASE,
    [Data] ntext COLLATE NOCASE,
    [IDUser] int,
    FOREIGN KEY ([IDUser]) REFERENCES [Users]([IDUser])
)
/*GO*/
CREATE TABLE [UserSettings] (
    [IDUserSetting] INTEGER PRIMARY KEY AUTOINCREMENT,
    [IDUser] int NOT NULL,
    [Key] nvarchar(100) COLLATE NOCASE,
    [Value] ntext COLLATE NOCASE,
    FOREIGN KEY ([IDUser]) REFERENCES [Users]([IDUser]) ON DELETE CASCADE
)
/*GO*/
CREATE TABLE [KindCodes] (
    [KindCode] nvarchar(20) COLLATE NOCASE NOT NULL PRIMARY KEY
)
/*GO*/
CREATE TABLE [ManufacturerKinds] (
    [IDManufacturerKind] INTEGER PRIMARY KEY AUTOINCREMENT,
    [IDManufacturer] int NOT NULL,
    [KindCode] nvarchar(20) COLLATE NOCASE NOT NULL,
    FOREIGN KEY ([KindCode]) REFERENCES [KindCodes]([KindCode]),
    FOREIGN KEY ([IDManufacturer]) REFERENCES [Manufacturers]([IDManufacturer]) ON DELETE CASCADE
)
/*GO*/
CREATE TABLE [Countries] (
    [IDCountry] INTEGER PRIMARY KEY AUTOINCREMENT,
    [Code] nvarchar(10) COLLATE NOCASE NOT NULL,
    [Name] nvarchar(100) COLLATE NOCASE NOT NULL
)
/*GO*/
CREATE TABLE [CodeTypes] (
    [CodeType] nvarchar(30) COLLATE NOCASE NOT NULL PRIMARY KEY,
    [Active] bit NOT NULL
)
/*GO*/
CREATE TABLE [AvailableCodeTypes] (
    [IDAvailableCodeType] INTEGER PRIMARY KEY AUTOINCREMENT,
    [CodeType] nvarchar(30) COLLATE NOCASE NOT NULL,
    [CodeMicroPoint] nvarchar(50) COLLATE NOCASE NOT NULL,
    [Active] bit NOT NULL,
    [Created] datetime NOT NULL,
    FOREIGN KEY ([CodeType]) REFERENCES [CodeTypes]([CodeType])
)
/*GO*/
INSERT INTO [BikeStates] ([IDBikeState], [StateText]) VALUES (1, 'Register'), (2, 'Deregister'), (3, 'Stolen'), (4, 'Lose'), (5, 'Deleted')
/*GO*/
INSERT INTO [KindCodes] ([KindCode]) VALUES ('bike'), ('wheel'), ('scooter'), ('stroller')
/*GO*/
INSERT INTO [Countries] ([Code], [Name]) VALUES ('CZ', 'Czech Republic'), ('SK', 'Slovakia'), ('DE', 'Germany'), ('AT', 'Austria'), ('PL', 'Poland')
/*GO*/
INSERT INTO [Manufacturers] ([Name]) VALUES ('Author'), ('Specialized'), ('Meyra'), ('Xiaomi'), ('Britax')
/*GO*/
INSERT INTO [ManufacturerKinds] ([IDManufacturer], [KindCode]) VALUES (1, 'bike'), (2, 'bike'), (3, 'wheel'), (4, 'scooter'), (5, 'stroller')
/*GO*/
INSERT INTO [BikeTypes] ([NameType], [KindCode]) VALUES ('Mountain bike', 'bike'), ('City bike', 'bike'), ('Manual wheelchair', 'wheel'), ('Electric scooter', 'scooter'), ('Stroller', 'stroller')
/*GO*/
INSERT INTO [BikeBrakes] ([IDBikeBrake], [BrakeName]) VALUES (1, 'Rim'), (2, 'Disc')
/*GO*/
INSERT INTO [CodeTypes] ([CodeType], [Active]) VALUES ('DataDot', 1), ('MicroPoint', 1)
/*GO*/
INSERT INTO [Users] ([UserName], [Password], [Active], [NameUser], [SurnameUser], [AllowEdit], [IsAdmin], [Email]) VALUES ('admin', 'wUWhjuvQxzfzQcR7IFQGKuAEXchiwmEM6MdfWKnhOsQ=', 1, 'Admin', 'BikeGuard', 1, 1, NULL)
