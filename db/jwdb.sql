-- The Joget database jwdb and the account the settings' ConnectionStrings name: the tables and procedures
-- that the program's SQL reads and calls, in their plainest working form. Safe to load again.
CREATE DATABASE IF NOT EXISTS jwdb CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'jwdb'@'127.0.0.1' IDENTIFIED BY 'jwdb';
CREATE USER IF NOT EXISTS 'jwdb'@'localhost' IDENTIFIED BY 'jwdb';
GRANT ALL PRIVILEGES ON jwdb.* TO 'jwdb'@'127.0.0.1';
GRANT ALL PRIVILEGES ON jwdb.* TO 'jwdb'@'localhost';
USE jwdb;

-- Dialer agents (MySQLConfiguration): login, password, extension, and the Joget account (c_quyen) they use.
CREATE TABLE IF NOT EXISTS app_fd_ce_taikhoan (
    id varchar(255) PRIMARY KEY,
    c_userName varchar(255),
    c_Password varchar(255),
    c_ExtensionNumber varchar(255),
    c_quyen varchar(255)
);
CREATE TABLE IF NOT EXISTS app_fd_ce_user (
    id varchar(255) PRIMARY KEY,
    c_username varchar(255),
    c_pwd varchar(255)
);
-- Number prefixes and the trunk that dials them.
CREATE TABLE IF NOT EXISTS app_fd_ce_dsdauso (
    id varchar(255) PRIMARY KEY,
    c_dauso varchar(255),
    c_trunk varchar(255)
);

-- Rate rows imported from a CSV file (ImportExcelBangTinhCuoc), kept under the id of their import.
CREATE TABLE IF NOT EXISTS app_fd_bangtinhcuoc_chitiet (
    id varchar(255) PRIMARY KEY,
    c_fk varchar(255),
    c_stt int,
    c_nhaCungCap varchar(255),
    c_loaiMang varchar(255),
    c_giaCuocNH varchar(255),
    c_giaCuocSauS varchar(255),
    c_giaCuocMotS varchar(255),
    createdBy varchar(255),
    createdByName varchar(255),
    dateCreated datetime
);

-- Sales (DatabaseConfigure): code-email ids such as "{hoten}"; a label with "KH -" reads the customer,
-- any other the ticket. c_type: a plain field, "Table" (rows of c_table_name whose c_<c_id_lien_ket> is
-- the customer or ticket id) or "SelectBox" (a value replaced by its label in c_table_name).
CREATE TABLE IF NOT EXISTS app_fd_sp_su_code_email (
    id varchar(255) PRIMARY KEY,
    c_label varchar(255),
    c_type varchar(255),
    c_table_name varchar(255),
    c_id_lien_ket varchar(255)
);
CREATE TABLE IF NOT EXISTS app_fd_sp_khachhang (
    id varchar(255) PRIMARY KEY,
    c_cif varchar(255),
    c_hoten varchar(255),
    c_phone varchar(255),
    c_email varchar(255),
    c_masothue varchar(255),
    c_diachi varchar(255),
    c_gioitinh varchar(255)
);
CREATE TABLE IF NOT EXISTS app_fd_sp_tickets (
    id varchar(255) PRIMARY KEY,
    c_MaTicket varchar(255),
    c_fkKH varchar(255),
    c_tieude varchar(255),
    c_trangthai varchar(255)
);
-- Stored queries (api/map/object) and the connections they run on; c_type: MySql, PostgreSQL,
-- MySql_WebRTC, Oracle or Combined.
CREATE TABLE IF NOT EXISTS app_fd_sp_core_connstr (
    id varchar(255) PRIMARY KEY,
    c_type varchar(255),
    c_connectionString text
);
CREATE TABLE IF NOT EXISTS app_fd_sp_core (
    id varchar(255) PRIMARY KEY,
    c_query text,
    c_temp text,
    c_type varchar(255)
);
-- SMS of the sales app, sent or to send.
CREATE TABLE IF NOT EXISTS app_fd_sp_sms (
    id varchar(255) PRIMARY KEY,
    c_idTicket varchar(255),
    c_phone varchar(255),
    c_content text,
    c_status varchar(255),
    dateCreated datetime
);
-- Social messages synced from the channels.
CREATE TABLE IF NOT EXISTS app_fd_sp_social (
    id varchar(255) PRIMARY KEY,
    c_channel varchar(255),
    c_sender varchar(255),
    c_content text,
    dateCreated datetime
);

DELIMITER $$

-- Stores the rows of in_json (nhaCungCap, loaiMang, giaCuocNH, giaCuocSauS, giaCuocMotS) under in_id,
-- replacing an earlier import of that id, and answers them as a JSON array.
CREATE OR REPLACE PROCEDURE tmp_import_excel_bangtinhcuoc(IN in_json longtext, IN in_id varchar(255), IN in_username varchar(255), IN in_fullname varchar(255))
BEGIN
    DELETE FROM app_fd_bangtinhcuoc_chitiet WHERE c_fk = in_id;
    INSERT INTO app_fd_bangtinhcuoc_chitiet (id, c_fk, c_stt, c_nhaCungCap, c_loaiMang, c_giaCuocNH, c_giaCuocSauS, c_giaCuocMotS, createdBy, createdByName, dateCreated)
    SELECT UUID(), in_id, j.stt, j.nhaCungCap, j.loaiMang, j.giaCuocNH, j.giaCuocSauS, j.giaCuocMotS, in_username, in_fullname, NOW()
      FROM JSON_TABLE(in_json, '$[*]' COLUMNS (
            stt FOR ORDINALITY,
            nhaCungCap varchar(255) PATH '$.nhaCungCap',
            loaiMang varchar(255) PATH '$.loaiMang',
            giaCuocNH varchar(255) PATH '$.giaCuocNH',
            giaCuocSauS varchar(255) PATH '$.giaCuocSauS',
            giaCuocMotS varchar(255) PATH '$.giaCuocMotS')) j;
    SELECT JSON_ARRAYAGG(JSON_OBJECT('nhaCungCap', c_nhaCungCap, 'loaiMang', c_loaiMang, 'giaCuocNH', c_giaCuocNH,
                                     'giaCuocSauS', c_giaCuocSauS, 'giaCuocMotS', c_giaCuocMotS) ORDER BY c_stt)
      FROM app_fd_bangtinhcuoc_chitiet WHERE c_fk = in_id;
END$$

-- Answers, as a JSON array, the customers matching any searched contact of in_json on cif, phone, email
-- or tax code; NULL when none match.
CREATE OR REPLACE PROCEDURE jw_get_searchKH(IN in_json longtext)
BEGIN
    SELECT JSON_ARRAYAGG(JSON_OBJECT('id', k.id, 'c_cif', k.c_cif, 'c_hoten', k.c_hoten, 'c_phone', k.c_phone,
                                     'c_email', k.c_email, 'c_masothue', k.c_masothue, 'c_diachi', k.c_diachi))
      FROM app_fd_sp_khachhang k
     WHERE EXISTS (SELECT 1 FROM JSON_TABLE(in_json, '$[*]' COLUMNS (
                        cif varchar(255) PATH '$.c_cif',
                        phone varchar(255) PATH '$.c_phone',
                        email varchar(255) PATH '$.c_email',
                        masothue varchar(255) PATH '$.c_masothue')) s
                    WHERE (s.cif <> '' AND s.cif = k.c_cif) OR (s.phone <> '' AND s.phone = k.c_phone)
                       OR (s.email <> '' AND s.email = k.c_email) OR (s.masothue <> '' AND s.masothue = k.c_masothue));
END$$

-- Answers {"phone", "text"} of the stored SMS in_id.
CREATE OR REPLACE PROCEDURE sys_getsms(IN in_id varchar(255))
BEGIN
    SELECT JSON_OBJECT('phone', c_phone, 'text', c_content) FROM app_fd_sp_sms WHERE id = in_id;
END$$

-- Records an SMS sent for the ticket in_idTicket under the id in_idSP (a new id when blank); answers that id.
CREATE OR REPLACE PROCEDURE sys_setsms(IN in_idTicket varchar(255), IN in_idSP varchar(255), IN in_status varchar(255), IN in_content text, IN in_phone varchar(255))
BEGIN
    DECLARE v_id varchar(255) DEFAULT IF(IFNULL(in_idSP, '') = '', CAST(UUID() AS CHAR), in_idSP);
    INSERT INTO app_fd_sp_sms (id, c_idTicket, c_phone, c_content, c_status, dateCreated)
    VALUES (v_id, in_idTicket, in_phone, in_content, in_status, NOW())
    ON DUPLICATE KEY UPDATE c_idTicket = in_idTicket, c_phone = in_phone, c_content = in_content, c_status = in_status;
    SELECT v_id;
END$$

-- Stores the social message of in_json ([{id, channel, sender}]) with the content x_content and answers the
-- notification to push: {"type": "social", id, channel, sender, content}.
CREATE OR REPLACE PROCEDURE sys_sync_social(IN in_json longtext, IN x_content longtext)
BEGIN
    DECLARE v_id varchar(255);
    DECLARE v_channel varchar(255);
    DECLARE v_sender varchar(255);
    SELECT j.id, j.channel, j.sender INTO v_id, v_channel, v_sender
      FROM JSON_TABLE(in_json, '$[0]' COLUMNS (
            id varchar(255) PATH '$.id',
            channel varchar(255) PATH '$.channel',
            sender varchar(255) PATH '$.sender')) j;
    SET v_id = IF(IFNULL(v_id, '') = '', CAST(UUID() AS CHAR), v_id);
    INSERT INTO app_fd_sp_social (id, c_channel, c_sender, c_content, dateCreated)
    VALUES (v_id, v_channel, v_sender, x_content, NOW())
    ON DUPLICATE KEY UPDATE c_channel = v_channel, c_sender = v_sender, c_content = x_content;
    SELECT JSON_OBJECT('type', 'social', 'id', v_id, 'channel', v_channel, 'sender', v_sender, 'content', x_content);
END$$

-- Contract: in_table names a table of options, app_fd_<in_table>, whose column c_<in_col> holds the values a
-- SelectBox stores and whose column c_label holds what each stands for; answers the label of in_value, or
-- NULL when that table has no such value.
CREATE OR REPLACE PROCEDURE sys_getcode(IN in_col varchar(255), IN in_value varchar(255), IN in_table varchar(255))
BEGIN
    SET @sys_getcode_label = NULL, @sys_getcode_value = in_value;
    SET @sys_getcode_sql = CONCAT('SELECT c_label INTO @sys_getcode_label FROM `app_fd_', REPLACE(in_table, '`', '``'),
                                  '` WHERE `c_', REPLACE(in_col, '`', '``'), '` = ? LIMIT 1');
    PREPARE sys_getcode_stmt FROM @sys_getcode_sql;
    EXECUTE sys_getcode_stmt USING @sys_getcode_value;
    DEALLOCATE PREPARE sys_getcode_stmt;
    SELECT @sys_getcode_label;
END$$

DELIMITER ;
