-- The database that MariaDB holds for the SQL Server stand-in: templates, documents, document values.
create table if not exists vorlagen (
    nr int auto_increment primary key,
    anwendungstyp varchar(20),
    vorlage longtext
);
create table if not exists dokumente (
    id int auto_increment primary key,
    dokumenttypnr varchar(50), vorlagenr varchar(50), dokumentdatum varchar(50), partnernr varchar(50),
    ersteller varchar(100), verantwortllich varchar(100), unterschrift_links varchar(100), unterschrift_rechts varchar(100),
    as_faksimile varchar(10), sperre varchar(10), direct_to_archive varchar(10), result_as_pdf varchar(10), usebeltatra_values varchar(10),
    dokument longtext
);
create table if not exists dokumentwerte (
    id int auto_increment primary key,
    dokumentid int,
    beginntextmarke varchar(100), endetextmarke varchar(100), feldname varchar(100),
    xvalue text
);
create or replace procedure sp_dokumentwerte(dokumentid varchar(20), modus int)
    select w.beginntextmarke, w.endetextmarke, w.feldname, w.xvalue from dokumentwerte w where w.dokumentid = dokumentid order by w.id;
