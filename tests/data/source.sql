-- A source database (an office's software) for the synchronisation tests.
CREATE TABLE Assureurs (
	code nvarchar(50) not null primary key,
	nom nvarchar(255) null
)
GO
INSERT INTO Assureurs (code, nom) VALUES (N'AXA', N'Axa France'), (N'ALZ', N'Allianz')
GO
CREATE TABLE Ecritures (
	journal nvarchar(20) not null,
	piece nvarchar(50) not null,
	date_ecriture datetime not null,
	compte nvarchar(50) null,
	tiers nvarchar(50) null,
	libelle nvarchar(255) null,
	debit decimal(18,2) null,
	credit decimal(18,2) null
)
GO
INSERT INTO Ecritures VALUES
	(N'VT', N'1', '2016-03-15', N'411', N'AXA', N'Prime 2016', 100.50, 0),
	(N'VT', N'2', '2020-06-01', N'411', N'ALZ', N'Prime 2020', 200, 0),
	(N'BQ', N'3', '2026-02-10', N'512', N'AXA', N'Règlement', 0, 75.25)
GO
CREATE TABLE Apporteurs (
	code nvarchar(50) not null primary key,
	nom nvarchar(255) null
)
GO
INSERT INTO Apporteurs (code, nom) VALUES (N'A1', N'Cabinet Un'), (N'A2', N'Cabinet Deux'), (N'A3', N'Cabinet Trois')
GO
