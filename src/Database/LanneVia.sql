-- LanneVia database: settings, mapping, External (synchronised), Book (accounting exports), Spy (logs).
-- One object per batch.

CREATE SCHEMA Setting
GO
CREATE SCHEMA Core
GO
CREATE SCHEMA [External]
GO
CREATE SCHEMA Book
GO
CREATE SCHEMA Spy
GO

-- ===== Setting: tables =====

CREATE TABLE Setting.Currencies (
	Code nvarchar(10) not null primary key,
	Name nvarchar(100) null,
	Symbol nvarchar(10) null
)
GO
CREATE TABLE Setting.Countries (
	ISO3 nvarchar(3) not null primary key,
	Name nvarchar(100) not null
)
GO
CREATE TABLE Setting.Entities (
	Code nvarchar(10) not null primary key,
	Name nvarchar(100) null,
	CurrencyCode nvarchar(10) null
)
GO
CREATE TABLE Setting.Departments (
	Code nvarchar(10) not null primary key,
	Name nvarchar(100) null
)
GO
CREATE TABLE Setting.Softwares (
	Code nvarchar(20) not null primary key,
	Name nvarchar(100) null
)
GO
CREATE TABLE Setting.EntitySoftwares (
	Id int identity(1,1) not null primary key,
	EntityCode nvarchar(10) not null foreign key references Setting.Entities(Code),
	SoftwareCode nvarchar(20) not null foreign key references Setting.Softwares(Code),
	ConnectionString nvarchar(max) null,
	IsActive bit not null default 1
)
GO
CREATE TABLE Setting.SyncTables (
	Id int identity(1,1) not null primary key,
	Name nvarchar(128) not null,
	[Order] int not null default 0,
	IsActive bit not null default 1,
	constraint UQ_Setting_SyncTables_Name unique (Name)
)
GO
CREATE TABLE Setting.SyncScripts (
	Id int identity(1,1) not null primary key,
	EntitySoftwareId int not null foreign key references Setting.EntitySoftwares(Id),
	TableId int not null foreign key references Setting.SyncTables(Id),
	Script nvarchar(max) null,
	IsActive bit not null default 1,
	IsTemporel bit not null default 0,
	IsNotToUpdate bit not null default 0
)
GO
CREATE TABLE Setting.InsuranceProducts (
	Code nvarchar(50) not null primary key,
	Name nvarchar(255) null
)
GO
CREATE TABLE Setting.InsuranceCoverages (
	Code nvarchar(50) not null primary key,
	Name nvarchar(255) null
)
GO

-- ===== Core: tables =====

CREATE TABLE Core.Insurers (
	Id int identity(1,1) not null primary key,
	Code nvarchar(50) not null,
	Name nvarchar(255) null,
	Address nvarchar(255) null,
	ZipCode nvarchar(100) null,
	CountryCode nvarchar(3) null foreign key references Setting.Countries(ISO3),
	Description nvarchar(255) null,
	AuxiliaryCode nvarchar(50) null,
	constraint UQ_Core_Insurers_Code unique (Code)
)
GO
CREATE TABLE Core.Introducers (
	Id int identity(1,1) not null primary key,
	Code nvarchar(50) not null,
	Name nvarchar(255) null,
	Address nvarchar(255) null,
	ZipCode nvarchar(100) null,
	CountryCode nvarchar(3) null foreign key references Setting.Countries(ISO3),
	Description nvarchar(255) null,
	AuxiliaryCode nvarchar(50) null,
	constraint UQ_Core_Introducers_Code unique (Code)
)
GO
CREATE TABLE Core.InsurerExternalMaps (
	Id int identity(1,1) not null primary key,
	InsurerId int not null foreign key references Core.Insurers(Id),
	ExternalSourceId int not null,
	ExternalId nvarchar(50) not null,
	constraint UQ_Core_InsurerExternalMaps unique (ExternalSourceId, ExternalId)
)
GO
CREATE TABLE Core.IntroducerExternalMaps (
	Id int identity(1,1) not null primary key,
	IntroducerId int not null foreign key references Core.Introducers(Id),
	ExternalSourceId int not null,
	ExternalId nvarchar(50) not null,
	constraint UQ_Core_IntroducerExternalMaps unique (ExternalSourceId, ExternalId)
)
GO

-- ===== External: tables filled by the synchronisation =====
-- Matched on the UNIQUE columns other than SourceId, deleted on the PRIMARY KEY (Id).

CREATE TABLE [External].Insurers (
	Id int identity(1,1) not null,
	SourceId int not null,
	Code nvarchar(50) not null,
	Name nvarchar(255) null,
	constraint PK_External_Insurers primary key (Id),
	constraint UQ_External_Insurers unique (SourceId, Code)
)
GO
CREATE TABLE [External].Introducers (
	Id int identity(1,1) not null,
	SourceId int not null,
	Code nvarchar(50) not null,
	Name nvarchar(255) null,
	constraint PK_External_Introducers primary key (Id),
	constraint UQ_External_Introducers unique (SourceId, Code)
)
GO
CREATE TABLE [External].Products (
	Id int identity(1,1) not null,
	SourceId int not null,
	Code nvarchar(50) not null,
	Name nvarchar(255) null,
	constraint PK_External_Products primary key (Id),
	constraint UQ_External_Products unique (SourceId, Code)
)
GO
CREATE TABLE [External].Coverages (
	Id int identity(1,1) not null,
	SourceId int not null,
	Code nvarchar(50) not null,
	Name nvarchar(255) null,
	constraint PK_External_Coverages primary key (Id),
	constraint UQ_External_Coverages unique (SourceId, Code)
)
GO
CREATE TABLE [External].Entries (
	Id int identity(1,1) not null,
	SourceId int not null,
	Journal nvarchar(20) not null,
	ExternalId nvarchar(50) not null,
	[Date] datetime null,
	Account nvarchar(50) null,
	TiersCode nvarchar(50) null,
	Label nvarchar(255) null,
	Debit decimal(18,2) null,
	Credit decimal(18,2) null,
	constraint PK_External_Entries primary key (Id),
	constraint UQ_External_Entries unique (SourceId, Journal, ExternalId)
)
GO

-- ===== Book: tables =====

CREATE TABLE Book.ExportHeaders (
	Id int identity(1,1) not null primary key,
	CreatedAt datetime not null default getdate(),
	SentAt datetime null,
	Entitie nvarchar(10) not null,
	Periode nvarchar(10) not null
)
GO
CREATE TABLE Book.ExportLines (
	Id int identity(1,1) not null primary key,
	HeaderId int not null foreign key references Book.ExportHeaders(Id),
	SourceId int not null,
	OfficeCode nvarchar(10) null,
	Journal nvarchar(20) not null,
	ExternalId nvarchar(50) not null,
	[Date] datetime null,
	Account nvarchar(50) null,
	TiersCode nvarchar(50) null,
	Label nvarchar(255) null,
	Debit decimal(18,2) null,
	Credit decimal(18,2) null,
	constraint UQ_Book_ExportLines unique (SourceId, Journal, ExternalId)
)
GO

-- ===== Spy: logs =====

CREATE TABLE Spy.SyncHeader (
	Id int identity(1,1) not null primary key,
	[Type] int null,
	StartDate datetime not null default getdate(),
	EndDate datetime null
)
GO
CREATE TABLE Spy.SyncTables (
	Id int identity(1,1) not null primary key,
	HeaderId int null,
	SyncScriptId int null,
	StartDate datetime not null default getdate(),
	EndDate datetime null,
	NbDestination int null,
	NbSource int null,
	NbAdd int null,
	NbEdit int null,
	NbDelete int null,
	NbErrorFk int null,
	NbError int null
)
GO
CREATE TABLE Spy.SyncErrors (
	Id int identity(1,1) not null primary key,
	SyncTableId int null,
	Parameters nvarchar(max) null,
	ErrorMessage nvarchar(max) null,
	CreatedAt datetime not null default getdate()
)
GO

-- ===== dbo: tables =====

CREATE TABLE employees (
	code nvarchar(50) not null primary key,
	nom nvarchar(255) null,
	email nvarchar(255) null,
	fonction nvarchar(255) null,
	date_naissance nvarchar(50) null,
	date_entree nvarchar(50) null,
	date_sortie nvarchar(50) null,
	actif nvarchar(50) null,
	mainoffice bit null
)
GO
CREATE TABLE produit_map (
	mprd_source_id int not null primary key,
	mprd_code nvarchar(50) not null
)
GO
CREATE TABLE garantie_map (
	mgar_source_id int not null primary key,
	mgar_code nvarchar(50) not null
)
GO

-- ===== Reference rows =====

INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'FRA', N'France');
INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'BEL', N'Belgique');
INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'CHE', N'Suisse');
INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'LUX', N'Luxembourg');
INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'MCO', N'Monaco');
INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'DEU', N'Allemagne');
INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'ESP', N'Espagne');
INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'ITA', N'Italie');
INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'GBR', N'Royaume-Uni');
INSERT INTO Setting.Countries (ISO3, Name) VALUES (N'MUS', N'Maurice');
GO

-- ===== Views =====

CREATE VIEW Setting.vw_SyncScripts
AS
select
	ss.Id,
	EntitySoftwares = es.EntityCode + '-' + es.SoftwareCode,
	[Table] = st.Name,
	ss.Script
from Setting.SyncScripts ss
	inner join Setting.EntitySoftwares es on es.Id = ss.EntitySoftwareId
	inner join Setting.SyncTables st on st.Id = ss.TableId
GO
CREATE VIEW Setting.vw_SyncableScipts
AS
select
	SyncScriptId = ss.Id,
	SyncTable = st.Name,
	EntitySoftwares = es.EntityCode + '-' + es.SoftwareCode,
	TableOrder = st.[Order]
from Setting.SyncScripts ss
	inner join Setting.EntitySoftwares es on es.Id = ss.EntitySoftwareId
	inner join Setting.SyncTables st on st.Id = ss.TableId
where ss.IsActive = 1
	and es.IsActive = 1
	and st.IsActive = 1
GO
CREATE VIEW Core.vw_InsurerMapState
AS
select
	e.SourceId,
	CodeExterne = e.Code,
	NomExterne = e.Name,
	CodeInterne = isnull(i.Code, '')
from [External].Insurers e
	left join Core.InsurerExternalMaps m on m.ExternalSourceId = e.SourceId and m.ExternalId = e.Code
	left join Core.Insurers i on i.Id = m.InsurerId
GO
CREATE VIEW Core.vw_IntroducerMapState
AS
select
	e.SourceId,
	CodeExterne = e.Code,
	NomExterne = e.Name,
	CodeInterne = isnull(i.Code, '')
from [External].Introducers e
	left join Core.IntroducerExternalMaps m on m.ExternalSourceId = e.SourceId and m.ExternalId = e.Code
	left join Core.Introducers i on i.Id = m.IntroducerId
GO
CREATE VIEW Core.vw_IntroducerExternalToMap
AS
select
	e.SourceId,
	CodeApporteur = e.Code,
	Apporteur = e.Name
from [External].Introducers e
where not exists (select 1 from Core.IntroducerExternalMaps m where m.ExternalSourceId = e.SourceId and m.ExternalId = e.Code)
GO
CREATE VIEW Book.vw_ComptaExternalGlobal
AS
select
	e.Id,
	e.SourceId,
	OfficeCode = es.EntityCode,
	e.Journal,
	e.ExternalId,
	e.[Date],
	e.Account,
	e.TiersCode,
	e.Label,
	e.Debit,
	e.Credit
from [External].Entries e
	inner join Setting.EntitySoftwares es on es.Id = e.SourceId
GO
CREATE VIEW Book.vw_ExternalBalanceCie
AS
select
	e.SourceId,
	e.TiersCode,
	Compagnie = isnull(i.Name, ''),
	[Date] = dateadd(month, datediff(month, 0, e.[Date]), 0),
	Debit = sum(isnull(e.Debit, 0)),
	Credit = sum(isnull(e.Credit, 0)),
	Balance = sum(isnull(e.Debit, 0)) - sum(isnull(e.Credit, 0))
from [External].Entries e
	left join [External].Insurers i on i.SourceId = e.SourceId and i.Code = e.TiersCode
group by e.SourceId, e.TiersCode, i.Name, dateadd(month, datediff(month, 0, e.[Date]), 0)
GO
CREATE VIEW produits
AS
select produit_code = Code, produit_intitule = Name from Setting.InsuranceProducts
GO
CREATE VIEW garanties
AS
select garantie_code = Code, garantie_intitule = Name from Setting.InsuranceCoverages
GO
CREATE VIEW front_produits
AS
select front_produit_id = Id, prd_nom = Name, prd_code = Code, SourceId from [External].Products
GO
CREATE VIEW front_garanties
AS
select front_gar_id = Id, gar_intitule = Name, gar_code = Code, SourceId from [External].Coverages
GO

-- ===== Setting: procedures =====

CREATE PROCEDURE Setting.sp_Currencies_upd
	@Code nvarchar(10) = null,
	@Name nvarchar(100) = null,
	@Symbol nvarchar(10) = null
AS
update Setting.Currencies set Name = @Name, Symbol = @Symbol where Code = @Code;
insert into Setting.Currencies (Code, Name, Symbol)
select @Code, @Name, @Symbol
where not exists (select 1 from Setting.Currencies where Code = @Code);
GO
CREATE PROCEDURE Setting.sp_Entities_upd
	@code nvarchar(10) = null,
	@name nvarchar(100) = null,
	@currencyCode nvarchar(10) = null
AS
update Setting.Entities set Name = @name, CurrencyCode = @currencyCode where Code = @code;
insert into Setting.Entities (Code, Name, CurrencyCode)
select @code, @name, @currencyCode
where not exists (select 1 from Setting.Entities where Code = @code);
GO
CREATE PROCEDURE Setting.sp_Departments_upd
	@Code nvarchar(10) = null,
	@Name nvarchar(100) = null
AS
update Setting.Departments set Name = @Name where Code = @Code;
insert into Setting.Departments (Code, Name)
select @Code, @Name
where not exists (select 1 from Setting.Departments where Code = @Code);
GO
CREATE PROCEDURE Setting.sp_Softwares_upd
	@Code nvarchar(20) = null,
	@Name nvarchar(100) = null
AS
update Setting.Softwares set Name = @Name where Code = @Code;
insert into Setting.Softwares (Code, Name)
select @Code, @Name
where not exists (select 1 from Setting.Softwares where Code = @Code);
GO
CREATE PROCEDURE Setting.sp_EntitySoftwares_upd
	@Id int = null,
	@EntityCode nvarchar(10) = null,
	@SoftwareCode nvarchar(20) = null,
	@ConnectionString nvarchar(max) = null,
	@IsActive bit = null
AS
update Setting.EntitySoftwares
set EntityCode = @EntityCode, SoftwareCode = @SoftwareCode, ConnectionString = @ConnectionString, IsActive = isnull(@IsActive, IsActive)
where Id = @Id;
insert into Setting.EntitySoftwares (EntityCode, SoftwareCode, ConnectionString, IsActive)
select @EntityCode, @SoftwareCode, @ConnectionString, isnull(@IsActive, 1)
where not exists (select 1 from Setting.EntitySoftwares where Id = @Id);
GO
CREATE PROCEDURE Setting.sp_SyncTables_upd
	@Id int = null,
	@Name nvarchar(128) = null,
	@Order int = null,
	@IsActive bit = null
AS
update Setting.SyncTables
set Name = @Name, [Order] = isnull(@Order, 0), IsActive = isnull(@IsActive, IsActive)
where Id = @Id;
insert into Setting.SyncTables (Name, [Order], IsActive)
select @Name, isnull(@Order, 0), isnull(@IsActive, 1)
where not exists (select 1 from Setting.SyncTables where Id = @Id);
GO
CREATE PROCEDURE Setting.sp_SyncScripts_upd
	@Id int = null,
	@EntitySoftwareId int = null,
	@TableId int = null,
	@Script nvarchar(max) = null,
	@IsActive bit = null,
	@IsTemporel bit = null,
	@IsNotToUpdate bit = null
AS
update Setting.SyncScripts
set EntitySoftwareId = @EntitySoftwareId, TableId = @TableId, Script = @Script,
	IsActive = isnull(@IsActive, IsActive), IsTemporel = isnull(@IsTemporel, IsTemporel), IsNotToUpdate = isnull(@IsNotToUpdate, IsNotToUpdate)
where Id = @Id;
insert into Setting.SyncScripts (EntitySoftwareId, TableId, Script, IsActive, IsTemporel, IsNotToUpdate)
select @EntitySoftwareId, @TableId, @Script, isnull(@IsActive, 1), isnull(@IsTemporel, 0), isnull(@IsNotToUpdate, 0)
where not exists (select 1 from Setting.SyncScripts where Id = @Id);
GO

-- ===== Core: procedures =====

CREATE PROCEDURE Core.sp_InsurerExternalMaps
	@insurerId int = null,
	@externalSourceId int = null,
	@externalId nvarchar(50) = null
AS
delete from Core.InsurerExternalMaps where ExternalSourceId = @externalSourceId and ExternalId = @externalId;
insert into Core.InsurerExternalMaps (InsurerId, ExternalSourceId, ExternalId)
select i.Id, @externalSourceId, @externalId from Core.Insurers i where i.Id = @insurerId;
GO
CREATE PROCEDURE Core.sp_InsurerExternalMapsWithCode
	@insurerCode nvarchar(50) = null,
	@externalSourceId int = null,
	@externalId nvarchar(50) = null
AS
delete from Core.InsurerExternalMaps where ExternalSourceId = @externalSourceId and ExternalId = @externalId;
insert into Core.InsurerExternalMaps (InsurerId, ExternalSourceId, ExternalId)
select i.Id, @externalSourceId, @externalId from Core.Insurers i where i.Code = @insurerCode;
GO
CREATE PROCEDURE Core.sp_IntroducerExternalMaps
	@IntroducerId int = null,
	@externalSourceId int = null,
	@externalId nvarchar(50) = null
AS
delete from Core.IntroducerExternalMaps where ExternalSourceId = @externalSourceId and ExternalId = @externalId;
insert into Core.IntroducerExternalMaps (IntroducerId, ExternalSourceId, ExternalId)
select i.Id, @externalSourceId, @externalId from Core.Introducers i where i.Id = @IntroducerId;
GO
CREATE PROCEDURE Core.sp_IntroducerExternalMapsWithCode
	@IntroducerCode nvarchar(50) = null,
	@externalSourceId int = null,
	@externalId nvarchar(50) = null
AS
delete from Core.IntroducerExternalMaps where ExternalSourceId = @externalSourceId and ExternalId = @externalId;
insert into Core.IntroducerExternalMaps (IntroducerId, ExternalSourceId, ExternalId)
select i.Id, @externalSourceId, @externalId from Core.Introducers i where i.Code = @IntroducerCode;
GO

-- ===== External: procedures called by the synchronisation =====

CREATE PROCEDURE [External].sp_Insurers_insert
	@SourceId int,
	@Code nvarchar(50) = null,
	@Name nvarchar(255) = null
AS
insert into [External].Insurers (SourceId, Code, Name) values (@SourceId, @Code, @Name);
GO
CREATE PROCEDURE [External].sp_Insurers_update
	@SourceId int,
	@Code nvarchar(50) = null,
	@Name nvarchar(255) = null
AS
update [External].Insurers set Name = @Name where SourceId = @SourceId and Code = @Code;
GO
CREATE PROCEDURE [External].sp_Introducers_insert
	@SourceId int,
	@Code nvarchar(50) = null,
	@Name nvarchar(255) = null
AS
insert into [External].Introducers (SourceId, Code, Name) values (@SourceId, @Code, @Name);
GO
CREATE PROCEDURE [External].sp_Introducers_update
	@SourceId int,
	@Code nvarchar(50) = null,
	@Name nvarchar(255) = null
AS
update [External].Introducers set Name = @Name where SourceId = @SourceId and Code = @Code;
GO
CREATE PROCEDURE [External].sp_Products_insert
	@SourceId int,
	@Code nvarchar(50) = null,
	@Name nvarchar(255) = null
AS
insert into [External].Products (SourceId, Code, Name) values (@SourceId, @Code, @Name);
GO
CREATE PROCEDURE [External].sp_Products_update
	@SourceId int,
	@Code nvarchar(50) = null,
	@Name nvarchar(255) = null
AS
update [External].Products set Name = @Name where SourceId = @SourceId and Code = @Code;
GO
CREATE PROCEDURE [External].sp_Coverages_insert
	@SourceId int,
	@Code nvarchar(50) = null,
	@Name nvarchar(255) = null
AS
insert into [External].Coverages (SourceId, Code, Name) values (@SourceId, @Code, @Name);
GO
CREATE PROCEDURE [External].sp_Coverages_update
	@SourceId int,
	@Code nvarchar(50) = null,
	@Name nvarchar(255) = null
AS
update [External].Coverages set Name = @Name where SourceId = @SourceId and Code = @Code;
GO
CREATE PROCEDURE [External].sp_Entries_insert
	@SourceId int,
	@Journal nvarchar(20) = null,
	@ExternalId nvarchar(50) = null,
	@Date datetime = null,
	@Account nvarchar(50) = null,
	@TiersCode nvarchar(50) = null,
	@Label nvarchar(255) = null,
	@Debit decimal(18,2) = null,
	@Credit decimal(18,2) = null
AS
insert into [External].Entries (SourceId, Journal, ExternalId, [Date], Account, TiersCode, Label, Debit, Credit)
values (@SourceId, @Journal, @ExternalId, @Date, @Account, @TiersCode, @Label, @Debit, @Credit);
GO
CREATE PROCEDURE [External].sp_Entries_update
	@SourceId int,
	@Journal nvarchar(20) = null,
	@ExternalId nvarchar(50) = null,
	@Date datetime = null,
	@Account nvarchar(50) = null,
	@TiersCode nvarchar(50) = null,
	@Label nvarchar(255) = null,
	@Debit decimal(18,2) = null,
	@Credit decimal(18,2) = null
AS
update [External].Entries
set [Date] = @Date, Account = @Account, TiersCode = @TiersCode, Label = @Label, Debit = @Debit, Credit = @Credit
where SourceId = @SourceId and Journal = @Journal and ExternalId = @ExternalId;
GO

-- ===== Book: procedures =====
-- @office_code and @periode ("mm/yyyy"): '%' (or null) means every office / every month.

CREATE PROCEDURE Book.sp_ExportPreview
	@office_code nvarchar(10) = null,
	@periode nvarchar(10) = null
AS
select s.Id, s.SourceId, s.OfficeCode, s.Journal, s.ExternalId, s.[Date], s.Account, s.TiersCode, s.Label, s.Debit, s.Credit
from Book.vw_ComptaExternalGlobal s
where (isnull(@office_code, '%') = '%' or s.OfficeCode = @office_code)
	and (isnull(@periode, '%') = '%' or RIGHT(CONVERT(VARCHAR(10), s.[Date], 103), 7) = @periode)
	and not exists (select 1 from Book.ExportLines e where e.Journal = s.Journal and e.ExternalId = s.ExternalId and e.SourceId = s.SourceId)
order by s.[Date], s.Journal, s.ExternalId;
GO
CREATE PROCEDURE Book.sp_ExportAdd
	@office_code nvarchar(10) = null,
	@periode nvarchar(10) = null
AS
declare @HeaderId int;
insert into Book.ExportHeaders (Entitie, Periode) values (isnull(@office_code, '%'), isnull(@periode, '%'));
set @HeaderId = scope_identity();
insert into Book.ExportLines (HeaderId, SourceId, OfficeCode, Journal, ExternalId, [Date], Account, TiersCode, Label, Debit, Credit)
select @HeaderId, s.SourceId, s.OfficeCode, s.Journal, s.ExternalId, s.[Date], s.Account, s.TiersCode, s.Label, s.Debit, s.Credit
from Book.vw_ComptaExternalGlobal s
where (isnull(@office_code, '%') = '%' or s.OfficeCode = @office_code)
	and (isnull(@periode, '%') = '%' or RIGHT(CONVERT(VARCHAR(10), s.[Date], 103), 7) = @periode)
	and not exists (select 1 from Book.ExportLines e where e.Journal = s.Journal and e.ExternalId = s.ExternalId and e.SourceId = s.SourceId);
GO
CREATE PROCEDURE Book.sp_ExportView
	@HeaderId int = null
AS
select l.Id, l.HeaderId, l.SourceId, l.OfficeCode, l.Journal, l.ExternalId, l.[Date], l.Account, l.TiersCode, l.Label, l.Debit, l.Credit
from Book.ExportLines l
where l.HeaderId = @HeaderId
order by l.[Date], l.Journal, l.ExternalId;
GO
CREATE PROCEDURE Book.sp_ExternalBalanceCieDetails
	@date datetime = null,
	@cie_id nvarchar(50) = null,
	@source_id int = null
AS
select e.Id, e.SourceId, e.Journal, e.ExternalId, e.[Date], e.Account, e.TiersCode, e.Label, e.Debit, e.Credit
from [External].Entries e
where e.SourceId = @source_id
	and e.TiersCode = @cie_id
	and dateadd(month, datediff(month, 0, e.[Date]), 0) = dateadd(month, datediff(month, 0, @date), 0)
order by e.Journal, e.ExternalId;
GO

-- ===== Spy: procedures =====

CREATE PROCEDURE Spy.sp_SyncTableFinish
	@log_id int = null,
	@log_nbr_destination int = null,
	@log_nbr_source int = null,
	@log_nbr_add int = null,
	@log_nbr_edit int = null,
	@log_nbr_del int = null,
	@log_nbr_fk int = null,
	@log_nbr_error int = null
AS
update Spy.SyncTables
set NbDestination = @log_nbr_destination,
	NbSource = @log_nbr_source,
	NbAdd = @log_nbr_add,
	NbEdit = @log_nbr_edit,
	NbDelete = @log_nbr_del,
	NbErrorFk = @log_nbr_fk,
	NbError = @log_nbr_error
where Id = @log_id;
GO

-- ===== dbo: procedures =====

CREATE PROCEDURE sp_employees
	@code nvarchar(50) = null,
	@nom nvarchar(255) = null,
	@email nvarchar(255) = null,
	@fonction nvarchar(255) = null,
	@date_naissance nvarchar(50) = null,
	@date_entree nvarchar(50) = null,
	@date_sortie nvarchar(50) = null,
	@actif nvarchar(50) = null,
	@mainoffice bit = null
AS
update employees
set nom = @nom, email = @email, fonction = @fonction, date_naissance = @date_naissance,
	date_entree = @date_entree, date_sortie = @date_sortie, actif = @actif, mainoffice = @mainoffice
where code = @code;
insert into employees (code, nom, email, fonction, date_naissance, date_entree, date_sortie, actif, mainoffice)
select @code, @nom, @email, @fonction, @date_naissance, @date_entree, @date_sortie, @actif, @mainoffice
where not exists (select 1 from employees where code = @code);
GO
CREATE PROCEDURE sp_produits
	@produit_code nvarchar(50) = null,
	@produit_intitule nvarchar(255) = null
AS
update Setting.InsuranceProducts set Name = @produit_intitule where Code = @produit_code;
insert into Setting.InsuranceProducts (Code, Name)
select @produit_code, @produit_intitule
where not exists (select 1 from Setting.InsuranceProducts where Code = @produit_code);
GO
CREATE PROCEDURE sp_garanties
	@garantie_code nvarchar(50) = null,
	@garantie_intitule nvarchar(255) = null
AS
update Setting.InsuranceCoverages set Name = @garantie_intitule where Code = @garantie_code;
insert into Setting.InsuranceCoverages (Code, Name)
select @garantie_code, @garantie_intitule
where not exists (select 1 from Setting.InsuranceCoverages where Code = @garantie_code);
GO
CREATE PROCEDURE sp_produit_map_simple
	@prd_intitule nvarchar(255) = null,
	@mprd_code nvarchar(50) = null
AS
delete from produit_map
where mprd_source_id in (select front_produit_id from front_produits where prd_nom = @prd_intitule);
insert into produit_map (mprd_source_id, mprd_code)
select front_produit_id, @mprd_code from front_produits
where prd_nom = @prd_intitule and isnull(@mprd_code, '') <> '';
GO
CREATE PROCEDURE sp_garantie_map_simple
	@gar_intitule nvarchar(255) = null,
	@mgar_code nvarchar(50) = null
AS
delete from garantie_map
where mgar_source_id in (select front_gar_id from front_garanties where gar_intitule = @gar_intitule);
insert into garantie_map (mgar_source_id, mgar_code)
select front_gar_id, @mgar_code from front_garanties
where gar_intitule = @gar_intitule and isnull(@mgar_code, '') <> '';
GO
