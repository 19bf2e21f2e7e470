-- The back office's tables in schema dbo (PostgreSQL stands in for SQL Server), with a small sample:
-- head office and two stores, their users and menu rights, and notices of this month and last month.
drop schema if exists dbo cascade;
create schema dbo;

create table dbo.POS_storedat (
    NO_STORE varchar(10) primary key,
    NM_STORE varchar(50) not null,
    TYPE_STORE char(1) not null -- '1' is head office
);

create table dbo.SYS_USERDAT (
    USER_ID varchar(20) primary key,
    USER_NAME varchar(50) not null,
    NO_STORE varchar(10) not null references dbo.POS_storedat
);

create table dbo.SYS_USERMENU (
    USER_ID varchar(20) references dbo.SYS_USERDAT,
    MENU_ID varchar(50),
    primary key (USER_ID, MENU_ID)
);

create table dbo.POS_POSTDOC (
    UID varchar(36) primary key,
    NO_STORE varchar(10) not null,
    SUBJECT varchar(200) not null,
    MESGLEVEL char(1) not null, -- 'L' normal, 'H' important
    MESGTIME int not null, -- days to keep
    DESCRIPTIONHTML text,
    FILES text, -- {"tbFILES1":"...",...,"tbFILES5":"..."}
    CREATE_ID varchar(50),
    CREATE_DT timestamp,
    BEG_DATE char(8), -- yyyyMMdd
    END_DATE char(8)
);

insert into dbo.POS_storedat values ('H000', '總公司', '1'), ('S001', '台北店', '2'), ('S002', '台中店', '2');
insert into dbo.SYS_USERDAT values ('hq01', '陳總部', 'H000'), ('st01', '林店長', 'S001'), ('st02', '王店員', 'S002');
insert into dbo.SYS_USERMENU values ('hq01', 'ECR_PostDoc'), ('st01', 'ECR_PostDoc');

insert into dbo.POS_POSTDOC
select gen_random_uuid(), no_store, subject, level, days, description, files, create_id, dt, to_char(dt, 'YYYYMMDD'), to_char(dt + days * interval '1 day', 'YYYYMMDD')
from (values
    ('S001', '年終盤點通知', 'H', 7, '請於月底前完成盤點。', '{"tbFILES1":"sample-count.txt","tbFILES2":"sample-form.txt","tbFILES3":"","tbFILES4":"","tbFILES5":""}', '陳總部', date_trunc('month', now()) + interval '9 hours'),
    ('S001', '新品上架', 'L', 14, '新品本週上架。', '{"tbFILES1":"","tbFILES2":"","tbFILES3":"","tbFILES4":"","tbFILES5":""}', '林店長', date_trunc('month', now()) + interval '10 hours'),
    ('S001', '上月促銷檔期', 'L', 30, '上月促銷說明。', '', '陳總部', date_trunc('month', now()) - interval '10 days'),
    ('S002', '台中店設備檢修', 'H', 3, '本月設備檢修。', '{"tbFILES1":"sample-form.txt","tbFILES2":"","tbFILES3":"","tbFILES4":"","tbFILES5":""}', '陳總部', date_trunc('month', now()) + interval '11 hours'),
    ('S002', '上月營業時間調整', 'H', 10, '上月營業時間調整。', '', '陳總部', date_trunc('month', now()) - interval '5 days'),
    ('S002', '上月清潔檢查', 'L', 5, '上月清潔檢查。', '', '王店員', date_trunc('month', now()) - interval '3 days')
) as sample(no_store, subject, level, days, description, files, create_id, dt);
