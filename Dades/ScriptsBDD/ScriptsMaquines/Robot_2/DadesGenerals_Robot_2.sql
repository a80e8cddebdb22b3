/*** Substitut de l'script del fabricant: textos d'alarma compartits pel tipus ***/
IF OBJECT_ID('dbo.Info_Aranyes_Alarmes', 'U') IS NULL CREATE TABLE dbo.Info_Aranyes_Alarmes(
    ID int NOT NULL PRIMARY KEY,
    ca varchar(255),
    es varchar(255),
    en varchar(255),
    grup_ca varchar(50),
    grup_es varchar(50),
    grup_en varchar(50)
)
GO
