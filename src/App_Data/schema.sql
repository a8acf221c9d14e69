-- Tables that the site's SQL names (SQL Server DDL); the SQL Server stand-in runs this when it makes a new database.
create table asycomppara2 (odcreditcontrol bit not null, odcreditmanage bit not null, ifjizhongcredit bit not null);
insert into asycomppara2 (odcreditcontrol, odcreditmanage, ifjizhongcredit) values (0, 0, 1);
create table aodjzcreditFlow (custno nvarchar(20) not null, jzno nvarchar(20) not null, dodt datetime not null, creditsum decimal(18,2) not null, usedcredit decimal(18,2) not null default 0);
create table aodjzcreditdetail (billno nvarchar(20) not null, billtype nvarchar(20) not null, jzno nvarchar(20) not null, custno nvarchar(20) not null, loans decimal(18,2), creditbalance decimal(18,2), nodooksum decimal(18,2));
create table abaproddocu (partno nvarchar(30) not null primary key, prodtype nvarchar(20));
create table aodorderh (odno nvarchar(20) not null primary key, custno nvarchar(20) not null, dook int not null default 0);
create table aodorderi (odno nvarchar(20) not null, partno nvarchar(30) not null, psum decimal(18,2) not null);
create table aotnoteh (otnoteno nvarchar(20) not null primary key, custno nvarchar(20) not null, dook int not null default 0);
create table aotnotei (otnoteno nvarchar(20) not null, partno nvarchar(30) not null, psum decimal(18,2) not null);
create table aotsendh (otsendno nvarchar(20) not null primary key, custno nvarchar(20) not null, dook int not null default 0);
create table aotsendi (otsendno nvarchar(20) not null, seqno int not null, partno nvarchar(30) not null, psum decimal(18,2) not null);
create table aotbackh (otbackno nvarchar(20) not null primary key, custno nvarchar(20) not null);
create table aotbacki (otbackno nvarchar(20) not null, seqno int not null, partno nvarchar(30) not null, psum decimal(18,2) not null);
create table agpgetchkoh (getchkono nvarchar(20) not null primary key, custno nvarchar(20) not null);
create table agpgetchkoi (getchkono nvarchar(20) not null, oseqno int not null, oreftype nvarchar(20) not null, ogetsum decimal(18,2) not null);
-- finish / unfinish notes of orders (common/aodfinishedit.aspx?histname=aodorderhist&fldname=odno)
create table aodorderhist (odno nvarchar(20) not null, userno nvarchar(20), dotype nvarchar(10), remark nvarchar(500));
-- leave rows that common/pickqinjia.aspx lists
create table ahrqinjia (pers_no nvarchar(20) not null, begdt datetime not null, enddt datetime not null, reason nvarchar(200));
