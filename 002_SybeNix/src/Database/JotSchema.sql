-- Jot Synchronizer schema: the tables and columns the synchronizer reads and writes, in the Jot_Synch database
-- (synchronizer settings) and the JOTSHIP ERP database (vessels, sync queue, packets, mail). Both databases must exist.
-- The program adds some of these columns and TBL_DTL_DATA_SYNCH_SQL itself when missing; they are here too.

CREATE TABLE Jot_Synch.dbo.TBL_DTL_SYNC_APPLICATION (
    [Comapny_ID] [int] NOT NULL,
    [SHORT_NAME] [varchar](50) NULL,
    [CLIENT_DB_NAME] [varchar](150) NULL,
    [DataBase_Connection] [varchar](1000) NULL,
    [App_Installation_Path] [varchar](500) NULL,
    [Web_Address] [varchar](500) NULL,
    [ACTIVE_STATUS] [int] NULL,
    CONSTRAINT [PK_TBL_DTL_SYNC_APPLICATION] PRIMARY KEY CLUSTERED ([Comapny_ID] ASC)
)

CREATE TABLE Jot_Synch.dbo.TBL_DTL_SYNC_CONFIGURATION (
    [ID] [int] NOT NULL,
    [COMPANY_ID] [int] NULL,
    [VARIABLE] [varchar](100) NULL,
    [VARIABLE_VALUE] [varchar](1000) NULL,
    [PARENT] [int] NULL,
    [ACTIVE_STATUS] [int] NULL,
    CONSTRAINT [PK_TBL_DTL_SYNC_CONFIGURATION] PRIMARY KEY CLUSTERED ([ID] ASC)
)

CREATE TABLE JOTSHIP.dbo.TBL_LIB_INF_COMPANY (
    [ID] [int] NOT NULL,
    [COMPANY_NAME] [varchar](200) NULL,
    [SHORT_NAME] [varchar](50) NULL,
    [ACTIVE_STATUS] [int] NULL,
    CONSTRAINT [PK_TBL_LIB_INF_COMPANY] PRIMARY KEY CLUSTERED ([ID] ASC)
)

CREATE TABLE JOTSHIP.dbo.TBL_LIB_INF_VESSEL (
    [ID] [int] NOT NULL,
    [VESSEL_NAME] [varchar](200) NULL,
    [SHORT_NAME] [varchar](50) NULL,
    [MANAGED_BY_COMPANY] [int] NULL,
    [EMAIL_ID1] [varchar](200) NULL,
    [IS_VESSEL] [int] NULL,
    [PACKET_ID] [int] NULL,
    [SUSPEND_SYNC] [int] NULL,
    [ACTIVE_STATUS] [int] NULL,
    [Sync_IsManualImport] [int] NULL DEFAULT (0),
    [Sync_IsManualExport] [int] NULL DEFAULT (0),
    [EMAIL_ENABLED] [int] NULL,
    CONSTRAINT [PK_TBL_LIB_INF_VESSEL] PRIMARY KEY CLUSTERED ([ID] ASC)
)

-- the outgoing sync queue: one row per changed record, SQL statement, attachment or request
CREATE TABLE JOTSHIP.dbo.TBL_DTL_DATA_SYNCH (
    [ID] [int] NOT NULL,
    [TABLE_NAME] [varchar](200) NULL,
    [PK_FieldNames] [varchar](max) NULL,
    [PK_FieldValues] [varchar](max) NULL,
    [Data_Details] [varchar](max) NULL,
    [VESSEL_ID] [int] NULL,
    [PACKET_Name] [varchar](200) NULL,
    [ACKD_By_Vessel] [int] NULL,
    [CREATED_BY] [int] NULL,
    [DATE_CREATED] [datetime] NULL,
    [ACTIVE_STATUS] [int] NULL,
    CONSTRAINT [PK_TBL_DTL_DATA_SYNCH] PRIMARY KEY CLUSTERED ([ID] ASC)
)

CREATE TABLE JOTSHIP.dbo.TBL_DTL_DATA_SYNCH_ARCHIVE (
    [ID] [int] IDENTITY(1,1) NOT NULL,
    [TABLE_NAME] [varchar](200) NULL,
    [PK_FieldNames] [varchar](max) NULL,
    [PK_FieldValues] [varchar](max) NULL,
    [Data_Details] [varchar](max) NULL,
    [VESSEL_ID] [int] NULL,
    [PACKET_Name] [varchar](200) NULL,
    [ACKD_By_Vessel] [int] NULL,
    [CREATED_BY] [int] NULL,
    [DATE_CREATED] [datetime] NULL,
    [ACTIVE_STATUS] [int] NULL,
    CONSTRAINT [PK_TBL_DTL_DATA_SYNCH_ARCHIVE] PRIMARY KEY CLUSTERED ([ID] ASC)
)

-- packets sent and received
CREATE TABLE JOTSHIP.dbo.JOT_SYNC_PACKET_STATUS (
    [ID] [int] IDENTITY(1,1) NOT NULL,
    [PACKET_NAME] [varchar](200) NULL,
    [VESSEL_CODE] [int] NULL,
    [SEND_STATUS] [int] NULL,
    [SEND_DATE] [datetime] NULL,
    [EXECUTE_STATUS] [int] NULL,
    [EXECUTE_DATE] [datetime] NULL,
    CONSTRAINT [PK_JOT_SYNC_PACKET_STATUS] PRIMARY KEY CLUSTERED ([ID] ASC)
)

CREATE TABLE JOTSHIP.dbo.TBL_DTL_DATA_SYNCH_ERROR_LOG (
    [GUID] [varchar](50) NOT NULL,
    [VESSEL_ID] [int] NOT NULL,
    [COMPANY_ID] [int] NULL,
    [PACKET_Name] [varchar](200) NULL,
    [Data_Details] [varchar](max) NULL,
    [Error_Details] [varchar](max) NULL,
    [Resolution_ID] [int] NULL,
    [Resolved] [int] NULL,
    [Remarks] [varchar](max) NULL,
    [CREATED_BY] [int] NULL,
    [DATE_CREATED] [datetime] NULL,
    [MODIFIED_BY] [int] NULL,
    [DATE_MODIFIED] [datetime] NULL,
    [DELETED_BY] [int] NULL,
    [DATE_DELETED] [datetime] NULL,
    [ACTIVE_STATUS] [int] NULL,
    CONSTRAINT [PK_TBL_DTL_DATA_SYNCH_ERROR_LOG] PRIMARY KEY CLUSTERED ([GUID] ASC, [VESSEL_ID] ASC)
)

-- SQL statements sent to a vessel and their results (the program also creates this table when missing)
CREATE TABLE JOTSHIP.dbo.TBL_DTL_DATA_SYNCH_SQL (
    [SQL_ID] [int] NOT NULL,
    [Vessel_Id] [int] NOT NULL,
    [Packet_Name] [varchar](max) NULL,
    [SQL_STATEMENT] [varchar](max) NULL,
    [SQL_RESULT] [varchar](max) NULL,
    [CREATED_BY] [int] NOT NULL,
    [DATE_CREATED] [datetime] NOT NULL,
    [MODIFIED_BY] [int] NULL,
    [DATE_MODIFIED] [datetime] NULL,
    [DELETED_BY] [int] NULL,
    [DATE_DELETED] [datetime] NULL,
    [ACTIVE_STATUS] [int] NOT NULL,
    CONSTRAINT [PK_TBL_DTL_DATA_SYNCH_SQL] PRIMARY KEY CLUSTERED ([SQL_ID] ASC)
)

-- office files to send to a vessel
CREATE TABLE JOTSHIP.dbo.TBL_DTL_DATA_SYNCH_FILES (
    [GUID] [varchar](50) NOT NULL,
    [VESSEL_ID] [int] NOT NULL,
    [File_Name] [varchar](500) NULL,
    [Ship_Path] [varchar](500) NULL,
    [Server_or_Email_PC] [int] NULL,
    [IS_UNRAR] [int] NULL,
    [Is_Synched] [int] NULL,
    [Is_Processed] [int] NULL,
    [Is_Imported] [int] NULL,
    [CREATED_BY] [int] NULL,
    [DATE_CREATED] [datetime] NULL,
    [ACTIVE_STATUS] [int] NULL,
    CONSTRAINT [PK_TBL_DTL_DATA_SYNCH_FILES] PRIMARY KEY CLUSTERED ([GUID] ASC, [VESSEL_ID] ASC)
)

-- attachments a vessel asks for again
CREATE TABLE JOTSHIP.dbo.TBL_DTL_DATA_SYNCH_ATTACHMENT_NOT_RCVD (
    [GUID] [varchar](50) NOT NULL,
    [VESSEL_ID] [int] NOT NULL,
    [FILE_NAME] [varchar](500) NULL,
    [Ship_Path] [varchar](500) NULL,
    [Server_or_Email_PC] [int] NULL,
    [REQUEST_STATUS] [int] NULL,
    [Packet_Name] [varchar](200) NULL,
    [CREATED_BY] [int] NULL,
    [DATE_CREATED] [datetime] NULL,
    [ACTIVE_STATUS] [int] NULL,
    CONSTRAINT [PK_TBL_DTL_DATA_SYNCH_ATTACHMENT_NOT_RCVD] PRIMARY KEY CLUSTERED ([GUID] ASC, [VESSEL_ID] ASC)
)

CREATE TABLE JOTSHIP.dbo.TBL_INF_VERSION_SHIPBOARD (
    [ID] [int] NOT NULL,
    [Vessel_ID] [int] NULL,
    [Version_Num] [varchar](50) NULL,
    [Version_Date] [datetime] NULL,
    [Synchr_Ver] [varchar](50) NULL,
    [CREATED_BY] [int] NULL,
    [DATE_CREATED] [datetime] NULL,
    [Active_Status] [int] NULL,
    CONSTRAINT [PK_TBL_INF_VERSION_SHIPBOARD] PRIMARY KEY CLUSTERED ([ID] ASC)
)

-- outgoing mail queue of the ERP and its attachments
CREATE TABLE JOTSHIP.dbo.TBL_DTL_INF_MAIL (
    [ID] [int] NOT NULL,
    [Subject] [varchar](1000) NULL,
    [Mail_To] [varchar](1000) NULL,
    [Mail_Body] [varchar](max) NULL,
    [Mail_Type] [int] NULL,
    [Created_By] [int] NULL,
    [DATE_CREATED] [datetime] NULL,
    [Active_Status] [int] NULL,
    CONSTRAINT [PK_TBL_DTL_INF_MAIL] PRIMARY KEY CLUSTERED ([ID] ASC)
)

CREATE TABLE JOTSHIP.dbo.TBL_DTL_CRW_ATTACHMENT (
    [ID] [int] NOT NULL,
    [MAIL_ID] [int] NULL,
    [ATTACHMENT] [varchar](1000) NULL,
    [ATTACHMENT_PATH] [varchar](1000) NULL,
    [CREATED_BY] [int] NULL,
    [DATE_CREATED] [datetime] NULL,
    [ACTIVE_STATUS] [int] NULL,
    CONSTRAINT [PK_TBL_DTL_CRW_ATTACHMENT] PRIMARY KEY CLUSTERED ([ID] ASC)
)
