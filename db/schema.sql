-- The tables that pages 02-03-05 and 02-03-06 read (MariaDB, standing in for SQL Server).

-- The items of the surgery forms: CP_TYPE 0 radio (options of word type CP_COLUMNREFCODE), 2 text box;
-- CP_ISNULL N: required; CP_OTHER Y: a radio with the other option.
create table SYS_COMPARISON (
  CP_COMPARISONID int primary key,
  CP_SURGERYGROUP varchar(20) not null,
  CP_TABLENAME varchar(50) not null,
  CP_COLUMNNAME varchar(50) not null,
  CP_TYPE char(1) not null,
  CP_COLUMNREFCODE varchar(30),
  CP_ISNULL char(1) not null default 'Y',
  CP_OTHER char(1) not null default 'N',
  CP_OTHERLENGTH int,
  CP_TEXTLENGTH int,
  CP_TOOLTIP varchar(200),
  CP_DISPLAY char(1) not null default 'Y'
);

create table SURGERY_MAIN (
  SM_ID int primary key,
  SM_HOSPITALID varchar(10) not null,
  SM_TRANSID varchar(20) not null,
  SM_OPERATIVENO varchar(20) not null,
  SM_SURGERYID varchar(20) not null
);

-- Which items a surgery id has.
create table SYS_SURGERYITEM (
  SI_SURGERYID varchar(20) not null,
  SI_COMPARISONID int not null,
  primary key (SI_SURGERYID, SI_COMPARISONID)
);

-- Forms verified for a surgery.
create table SGY_VERIFY (
  SM_ID int not null,
  SV_TABLENAME varchar(50) not null,
  primary key (SM_ID, SV_TABLENAME)
);

create table SYS_WORDTYPE (
  WT_SYSTEM varchar(10) not null,
  WT_TYPE varchar(30) not null,
  WT_VALUE varchar(20) not null,
  WT_DISPLAY char(1) not null default 'Y',
  WT_ORDER int not null,
  primary key (WT_SYSTEM, WT_TYPE, WT_VALUE)
);

-- Comma-separated competence of an authority: query, verify.
create table SYS_COMPETENCE (
  CM_AUTHORITY varchar(20) primary key,
  CM_COMPETENCE varchar(50) not null
);

-- The forms, one row a surgery, each column an item of SYS_COMPARISON.
create table SGY_Pre_Assessment (
  SM_ID int primary key,
  ASA_Class varchar(10),
  Smoking varchar(20),
  Weight decimal(5,1),
  Operative_No varchar(20)
);

create table SGY_Anesthesia_Record (
  SM_ID int primary key,
  Anesthesia_Type varchar(30),
  Blood_Loss int,
  Start_Time datetime
);

create table SGY_Recovery (
  SM_ID int primary key,
  Pain_Score int,
  Note varchar(200)
);
