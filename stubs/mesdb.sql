-- Stand-in for the plant's Oracle MES database, loaded by stubs/mesdb.sh into MariaDB in its
-- Oracle mode: the tables and columns that MESHelper names, the stored procedures it calls, and
-- a small sample plant. makeaddress and makeimei are the stand-in's own address and IMEI pools.
set sql_mode=ORACLE;
drop database if exists mes;
create database mes character set utf8mb4;
use mes;

create table employee(em_code varchar2(20), em_name varchar2(50), em_type varchar2(20), em_password varchar2(50));
create table cs$empgroup(eg_emcode varchar2(20), eg_groupcode varchar2(20));
create table cs$userresource(ur_groupcode varchar2(20), ur_resourcecode varchar2(20));
create table step(st_code varchar2(20), st_name varchar2(50), st_badgroupcode varchar2(20));
create table source(sc_code varchar2(20), sc_stepcode varchar2(20), sc_stepname varchar2(50), sc_linecode varchar2(20), sc_statuscode varchar2(20));
create table craft(cr_id int, cr_code varchar2(20), cr_prodcode varchar2(20));
create table craftdetail(cd_crid int, cd_stepcode varchar2(20), cd_nextstepcode varchar2(20));
create table make(ma_id int, ma_code varchar2(20), ma_prodcode varchar2(20), ma_craftcode varchar2(20), ma_craftname varchar2(50),
  ma_wccode varchar2(20), ma_softversion varchar2(50), ma_salecode varchar2(20));
create table stepproduct(sp_mothercode varchar2(20), sp_stepcode varchar2(20), sp_soncode varchar2(20), sp_detno int);
create table makeserial(ms_id int, ms_code varchar2(30), ms_sncode varchar2(30), ms_makecode varchar2(20), ms_prodcode varchar2(20),
  ms_craftcode varchar2(20), ms_status int, ms_stepcode varchar2(20), ms_nextstepcode varchar2(20), ms_checkno varchar2(20),
  ms_outboxcode varchar2(20), ms_mac varchar2(30), ms_bt varchar2(30), ms_othcode1 varchar2(50), ms_othcode2 varchar2(50),
  ms_othcode3 varchar2(50), ms_imei1 varchar2(30), ms_imei2 varchar2(30), ms_imei3 varchar2(30), ms_meid varchar2(30),
  ms_netcode varchar2(50), ms_psn varchar2(50), ms_othid1 varchar2(200), ms_othid2 varchar2(200), ms_othid3 varchar2(200));
create table makesnrelation(beforesn varchar2(30), sn varchar2(30));
create table makebad(mb_id int, mb_makecode varchar2(20), mb_mscode varchar2(30), mb_sncode varchar2(30), mb_inman varchar2(20),
  mb_indate date, mb_stepcode varchar2(20), mb_sourcecode varchar2(20), mb_badcode varchar2(20), mb_badtable varchar2(20),
  mb_bgcode varchar2(20), mb_soncode varchar2(20), mb_status int);
create table steptestdetail(std_id int, std_class varchar2(20), std_sn varchar2(30), std_makecode varchar2(20),
  std_actualvalue varchar2(200), std_testresult varchar2(20), std_indate date, std_rescode varchar2(20));
create table makeaddress(ad_id int, ad_makecode varchar2(20), ad_mac varchar2(30), ad_bt varchar2(30), ad_code1 varchar2(50),
  ad_code2 varchar2(50), ad_code3 varchar2(50), ad_sncode varchar2(30));
create table makeimei(im_id int, im_makecode varchar2(20), im_imei1 varchar2(30), im_imei2 varchar2(30), im_imei3 varchar2(30),
  im_meid varchar2(30), im_netcode varchar2(50), im_psn varchar2(50), im_id1 varchar2(200), im_id2 varchar2(200),
  im_id3 varchar2(200), im_sncode varchar2(30));
create sequence makebad_seq;
create sequence steptestdetail_seq;

delimiter //
-- Route check: the newest row of the exact SN, at an audited resource, at its next step.
create procedure CS_CHECKSTEPSNANDMACODE(v_i_macode in varchar2, v_i_sourcecode in varchar2, v_i_sncode in varchar2,
  v_i_usercode in varchar2, v_o_macode out varchar2, v_o_msid out varchar2, v_o_errmsg out varchar2) as
  v_msid int; v_step varchar2(20); v_makecode varchar2(20); v_status int; v_next varchar2(20);
begin
  select max(ms_id) into v_msid from makeserial where ms_sncode = v_i_sncode;
  select max(sc_stepcode) into v_step from source where sc_code = v_i_sourcecode and sc_statuscode = 'AUDITED';
  select max(ms_makecode), max(ms_status), max(ms_nextstepcode) into v_makecode, v_status, v_next from makeserial where ms_id = v_msid;
  if v_msid is null then
    v_o_errmsg := '序列号' || v_i_sncode || '不存在';
  elsif v_step is null then
    v_o_errmsg := '岗位资源' || v_i_sourcecode || '不存在或者未审核';
  elsif nvl(v_i_macode, '') <> '' and v_i_macode <> v_makecode then
    v_o_errmsg := '序列号' || v_i_sncode || '不属于工单' || v_i_macode;
  elsif v_status = 2 then
    v_o_errmsg := '序列号' || v_i_sncode || '已完工';
  elsif v_status = 3 then
    v_o_errmsg := '序列号' || v_i_sncode || '测试NG，请重新测试或者判定为不良';
  elsif nvl(v_next, '') <> v_step then
    v_o_errmsg := '序列号下一工序' || v_next || ',当前岗位资源不允许采集';
  else
    v_o_macode := v_makecode;
    v_o_msid := v_msid;
  end if;
end//

-- Step result: OK moves the serial on along its route (finished, status 2, after the last
-- step); NG keeps it at the step in status 3.
create procedure CS_SETSTEPRESULT(v_i_macode in varchar2, v_i_sourcecode in varchar2, v_i_sncode in varchar2,
  v_i_usercode in varchar2, v_i_result in varchar2, v_o_errmsg out varchar2) as
  v_msid int; v_step varchar2(20); v_next varchar2(20);
begin
  select max(ms_id) into v_msid from makeserial where ms_sncode = v_i_sncode and ms_makecode = v_i_macode;
  select max(sc_stepcode) into v_step from source where sc_code = v_i_sourcecode;
  if v_msid is null then
    v_o_errmsg := '序列号' || v_i_sncode || '不存在于工单' || v_i_macode;
  elsif v_step is null then
    v_o_errmsg := '岗位资源' || v_i_sourcecode || '不存在';
  elsif v_i_result = 'NG' then
    update makeserial set ms_status = 3, ms_stepcode = v_step, ms_nextstepcode = v_step where ms_id = v_msid;
  elsif v_i_result = 'OK' then
    select max(cd_nextstepcode) into v_next from makeserial join craft on cr_code = ms_craftcode and cr_prodcode = ms_prodcode
      join craftdetail on cd_crid = cr_id where ms_id = v_msid and cd_stepcode = v_step;
    update makeserial set ms_stepcode = v_step, ms_nextstepcode = v_next, ms_status = case when v_next is null then 2 else 1 end
      where ms_id = v_msid;
  else
    v_o_errmsg := '测试结果必须为NG或者OK';
  end if;
end//

-- SN change: the serial of the test SN takes the formal SN, then the step result is recorded.
create procedure CS_DLLSNCHANGE(v_i_tsn in varchar2, v_i_sncode in varchar2, v_i_sourcecode in varchar2,
  v_i_usercode in varchar2, v_i_result in varchar2, v_i_errcode in varchar2, v_o_errmsg out varchar2) as
  v_msid int; v_held int; v_makecode varchar2(20); v_step varchar2(20); v_bgroup varchar2(20);
  v_rest varchar2(200); v_code varchar2(20); v_pos int;
begin
  select max(ms_id) into v_msid from makeserial where ms_sncode = v_i_tsn;
  select count(1) into v_held from makeserial where ms_sncode = v_i_sncode and ms_id <> nvl(v_msid, -1);
  if v_msid is null then
    v_o_errmsg := '测试序列号' || v_i_tsn || '不存在';
  elsif v_held > 0 then
    v_o_errmsg := '序列号' || v_i_sncode || '已被其它序列号使用';
  else
    select ms_makecode into v_makecode from makeserial where ms_id = v_msid;
    insert into makesnrelation(beforesn, sn) values (v_i_tsn, v_i_sncode);
    update makeserial set ms_sncode = v_i_sncode where ms_id = v_msid;
    if v_i_result = 'NG' then
      select max(sc_stepcode) into v_step from source where sc_code = v_i_sourcecode;
      select max(st_badgroupcode) into v_bgroup from step where st_code = v_step;
      v_rest := v_i_errcode;
      while nvl(v_rest, '') <> '' loop
        v_pos := instr(v_rest, ',');
        if v_pos = 0 then
          v_code := v_rest; v_rest := '';
        else
          v_code := substr(v_rest, 1, v_pos - 1); v_rest := substr(v_rest, v_pos + 1);
        end if;
        insert into makebad(mb_id, mb_makecode, mb_mscode, mb_sncode, mb_inman, mb_indate, mb_stepcode, mb_sourcecode, mb_badcode,
          mb_badtable, mb_bgcode, mb_soncode, mb_status)
          select makebad_seq.nextval, ma_code, ms_code, ms_sncode, v_i_usercode, sysdate, v_step, v_i_sourcecode, v_code, '', v_bgroup,
            sp_soncode, '0' from make left join makeserial on ms_makecode = ma_code left join stepproduct
            on sp_mothercode = ma_prodcode and sp_stepcode = ms_nextstepcode where ms_id = v_msid;
      end loop;
    end if;
    call CS_SETSTEPRESULT(v_makecode, v_i_sourcecode, v_i_sncode, v_i_usercode, v_i_result, v_o_errmsg);
  end if;
end//

-- Address allocation: the serial's row of its work order's pool again, else the first free row.
create procedure CS_GETADDRESSBYMAKECODE(v_i_sncode in varchar2, v_i_macode in varchar2, v_o_mac out varchar2, v_o_bt out varchar2,
  v_o_code1 out varchar2, v_o_code2 out varchar2, v_o_code3 out varchar2, v_o_errmsg out varchar2) as
  v_id int;
begin
  select max(ad_id) into v_id from makeaddress where ad_makecode = v_i_macode and ad_sncode = v_i_sncode;
  if v_id is null then
    select min(ad_id) into v_id from makeaddress where ad_makecode = v_i_macode and ad_sncode is null;
  end if;
  if nvl(v_i_macode, '') = '' then
    v_o_errmsg := '序列号' || v_i_sncode || '未归属工单';
  elsif v_id is null then
    v_o_errmsg := '工单' || v_i_macode || '无可分配的地址';
  else
    update makeaddress set ad_sncode = v_i_sncode where ad_id = v_id;
    select ad_mac, ad_bt, ad_code1, ad_code2, ad_code3 into v_o_mac, v_o_bt, v_o_code1, v_o_code2, v_o_code3
      from makeaddress where ad_id = v_id;
  end if;
end//

create procedure CS_SETADDRESSINFO(v_i_sncode in varchar2, v_i_mac in varchar2, v_i_bt in varchar2, v_i_code1 in varchar2,
  v_i_code2 in varchar2, v_i_code3 in varchar2, v_o_errmsg out varchar2) as
  v_msid int;
begin
  select max(ms_id) into v_msid from makeserial where ms_sncode = v_i_sncode;
  if v_msid is null then
    v_o_errmsg := '序列号' || v_i_sncode || '不存在';
  else
    update makeserial set ms_mac = v_i_mac, ms_bt = v_i_bt, ms_othcode1 = v_i_code1, ms_othcode2 = v_i_code2,
      ms_othcode3 = v_i_code3 where ms_id = v_msid;
  end if;
end//

-- IMEI allocation from the pool of the serial's work order: by net code, else by IMEI1, else the
-- serial's row again or the first free row.
create procedure CS_GETIMEIORNETCODERANGE(v_i_sncode in varchar2, v_i_macode in varchar2, v_i_imei in varchar2,
  v_i_netcode in varchar2, v_o_imei1 out varchar2, v_o_imei2 out varchar2, v_o_imei3 out varchar2, v_o_meid out varchar2,
  v_o_netcode out varchar2, v_o_psn out varchar2, v_o_id1 out varchar2, v_o_id2 out varchar2, v_o_id3 out varchar2,
  v_o_errmsg out varchar2) as
  v_makecode varchar2(20); v_id int; v_holder varchar2(30);
begin
  select max(ms_makecode) into v_makecode from makeserial
    where ms_id = (select max(ms_id) from makeserial where ms_sncode = v_i_sncode);
  if nvl(v_i_netcode, '') <> '' then
    select max(im_id), max(im_sncode) into v_id, v_holder from makeimei where im_makecode = v_makecode and im_netcode = v_i_netcode;
  elsif nvl(v_i_imei, '') <> '' then
    select max(im_id), max(im_sncode) into v_id, v_holder from makeimei where im_makecode = v_makecode and im_imei1 = v_i_imei;
  else
    select max(im_id) into v_id from makeimei where im_makecode = v_makecode and im_sncode = v_i_sncode;
    if v_id is null then
      select min(im_id) into v_id from makeimei where im_makecode = v_makecode and im_sncode is null;
    end if;
  end if;
  if v_makecode is null then
    v_o_errmsg := '序列号' || v_i_sncode || '不存在';
  elsif v_id is null then
    v_o_errmsg := '工单' || v_makecode || '无可分配的IMEI或网标';
  elsif v_holder <> v_i_sncode then
    v_o_errmsg := 'IMEI或网标已被序列号' || v_holder || '使用';
  else
    update makeimei set im_sncode = v_i_sncode where im_id = v_id;
    select im_imei1, im_imei2, im_imei3, im_meid, im_netcode, im_psn, im_id1, im_id2, im_id3
      into v_o_imei1, v_o_imei2, v_o_imei3, v_o_meid, v_o_netcode, v_o_psn, v_o_id1, v_o_id2, v_o_id3 from makeimei where im_id = v_id;
  end if;
end//

-- Stores each non-empty value on the serial; an empty one leaves its column as it is.
create procedure CS_SETKEYINFO(v_i_sncode in varchar2, v_i_imei1 in varchar2, v_i_imei2 in varchar2, v_i_imei3 in varchar2,
  v_i_meid in varchar2, v_i_netcode in varchar2, v_i_psn in varchar2, v_i_id1 in varchar2, v_i_id2 in varchar2,
  v_i_id3 in varchar2, v_o_errmsg out varchar2) as
  v_msid int;
begin
  select max(ms_id) into v_msid from makeserial where ms_sncode = v_i_sncode;
  if v_msid is null then
    v_o_errmsg := '序列号' || v_i_sncode || '不存在';
  else
    update makeserial set ms_imei1 = nvl(nullif(v_i_imei1, ''), ms_imei1), ms_imei2 = nvl(nullif(v_i_imei2, ''), ms_imei2),
      ms_imei3 = nvl(nullif(v_i_imei3, ''), ms_imei3), ms_meid = nvl(nullif(v_i_meid, ''), ms_meid),
      ms_netcode = nvl(nullif(v_i_netcode, ''), ms_netcode), ms_psn = nvl(nullif(v_i_psn, ''), ms_psn),
      ms_othid1 = nvl(nullif(v_i_id1, ''), ms_othid1), ms_othid2 = nvl(nullif(v_i_id2, ''), ms_othid2),
      ms_othid3 = nvl(nullif(v_i_id3, ''), ms_othid3) where ms_id = v_msid;
  end if;
end//

-- A serial's data, the SN found directly or through makesnrelation.
create procedure CS_DLLGETSNINFO(v_i_sncode in varchar2, v_o_makecode out varchar2, v_o_salecode out varchar2,
  v_o_prodtype out varchar2, v_o_softverision1 out varchar2, v_o_softverision2 out varchar2, v_o_softverision3 out varchar2,
  v_o_materialcode1 out varchar2, v_o_materialcode2 out varchar2, v_o_materialcode3 out varchar2, v_o_mac out varchar2,
  v_o_bt out varchar2, v_o_imei1 out varchar2, v_o_imei2 out varchar2, v_o_imei3 out varchar2, v_o_meid out varchar2,
  v_o_netcode out varchar2, v_o_psn out varchar2, v_o_id1 out varchar2, v_o_id2 out varchar2, v_o_id3 out varchar2,
  v_o_item1 out varchar2, v_o_item2 out varchar2, v_o_item3 out varchar2, v_o_item4 out varchar2, v_o_errmsg out varchar2,
  v_o_materialcode4 out varchar2, v_o_materialcode5 out varchar2) as
  v_msid int; v_n int := 0;
begin
  select max(ms_id) into v_msid from makeserial where ms_sncode in (select v_i_sncode from dual
    union select sn from makesnrelation where beforesn = v_i_sncode and sn <> ' '
    union select beforesn from makesnrelation where sn = v_i_sncode and beforesn <> ' ');
  if v_msid is null then
    v_o_errmsg := '序列号' || v_i_sncode || '不存在';
  else
    select ms_makecode, ma_salecode, ms_prodcode, ma_softversion, ms_mac, ms_bt, ms_imei1, ms_imei2, ms_imei3, ms_meid,
      ms_netcode, ms_psn, ms_othid1, ms_othid2, ms_othid3
      into v_o_makecode, v_o_salecode, v_o_prodtype, v_o_softverision1, v_o_mac, v_o_bt, v_o_imei1, v_o_imei2, v_o_imei3,
      v_o_meid, v_o_netcode, v_o_psn, v_o_id1, v_o_id2, v_o_id3
      from makeserial left join make on ma_code = ms_makecode where ms_id = v_msid;
    for material in (select sp_soncode from stepproduct where sp_mothercode = v_o_prodtype order by sp_detno) loop
      v_n := v_n + 1;
      case v_n
        when 1 then v_o_materialcode1 := material.sp_soncode;
        when 2 then v_o_materialcode2 := material.sp_soncode;
        when 3 then v_o_materialcode3 := material.sp_soncode;
        when 4 then v_o_materialcode4 := material.sp_soncode;
        when 5 then v_o_materialcode5 := material.sp_soncode;
        else null;
      end case;
    end loop;
  end if;
end//
delimiter ;

-- The sample plant: route CR1 of product PROD1 runs S10 -> S20 -> S30.
insert into employee values ('ADMIN', '管理员', 'admin', 'admin123'), ('OP1', '操作员1', 'operator', 'op1pass'),
  ('OP2', '操作员2', 'operator', 'op2pass');
insert into cs$empgroup values ('OP1', 'G1');
insert into cs$userresource values ('G1', 'RES1'), ('G1', 'RES2');
insert into step values ('S10', '主板测试', 'BG10'), ('S20', '整机测试', 'BG20'), ('S30', '写号', 'BG30');
insert into source values ('RES1', 'S10', '主板测试', 'L1', 'AUDITED'), ('RES2', 'S20', '整机测试', 'L1', 'AUDITED'),
  ('RES3', 'S30', '写号', 'L1', 'AUDITED'), ('RES9', 'S10', '主板测试', 'L1', 'ENTERING');
insert into craft values (1, 'CR1', 'PROD1');
insert into craftdetail values (1, 'S10', 'S20'), (1, 'S20', 'S30'), (1, 'S30', null);
insert into make values (1, 'MO1', 'PROD1', 'CR1', '手机组装', 'WC1', 'V1.0.3', 'SO1');
insert into stepproduct values ('PROD1', 'S10', 'MAT-PCB', 1), ('PROD1', 'S20', 'MAT-LCD', 2), ('PROD1', 'S30', 'MAT-BAT', 3);
insert into makeserial(ms_id, ms_code, ms_sncode, ms_makecode, ms_prodcode, ms_craftcode, ms_status, ms_nextstepcode)
  select 100 + n, 'MS' || lpad(n, 3, '0'), 'SN' || lpad(n, 3, '0'), 'MO1', 'PROD1', 'CR1', 1, 'S10'
  from (select 1 n union select 2 union select 3 union select 4 union select 5 union select 6 union select 7 union select 8
    union select 9 union select 10 union select 11 union select 12) serials;
insert into makesnrelation values ('TSN002', 'SN002');
update makeserial set ms_mac = '00:11:22:33:44:05', ms_bt = '00:11:22:33:55:05', ms_othcode1 = 'C105', ms_imei1 = '860000000000051',
  ms_imei2 = '860000000000052', ms_meid = 'A0000000000005', ms_netcode = 'NET0005', ms_psn = 'PSN0005', ms_othid1 = 'KEY0005'
  where ms_sncode = 'SN005';
insert into makeaddress(ad_id, ad_makecode, ad_mac, ad_bt, ad_code1, ad_code2, ad_code3) values
  (1, 'MO1', '00:11:22:00:00:01', '00:11:22:10:00:01', 'A1', 'B1', 'C1'),
  (2, 'MO1', '00:11:22:00:00:02', '00:11:22:10:00:02', 'A2', 'B2', 'C2'),
  (3, 'MO1', '00:11:22:00:00:03', '00:11:22:10:00:03', 'A3', 'B3', 'C3');
insert into makeimei(im_id, im_makecode, im_imei1, im_imei2, im_imei3, im_meid, im_netcode, im_psn, im_id1, im_id2, im_id3) values
  (1, 'MO1', '861000000000011', '861000000000012', '861000000000013', 'A1000000000001', 'NET0001', 'PSN0001', 'ID1-1', 'ID2-1', 'ID3-1'),
  (2, 'MO1', '861000000000021', '861000000000022', '861000000000023', 'A1000000000002', 'NET0002', 'PSN0002', 'ID1-2', 'ID2-2', 'ID3-2'),
  (3, 'MO1', '861000000000031', '861000000000032', '861000000000033', 'A1000000000003', 'NET0003', 'PSN0003', 'ID1-3', 'ID2-3', 'ID3-3');

-- The library's database user.
create or replace user MES_TEST@localhost identified by 'mes_test';
grant all on mes.* to MES_TEST@localhost;
