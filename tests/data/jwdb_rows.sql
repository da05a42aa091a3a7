-- Rows only the tests need; loaded again before every run.
DELETE FROM app_fd_ce_taikhoan WHERE id LIKE 'test-%';
DELETE FROM app_fd_ce_user WHERE id LIKE 'test-%';
DELETE FROM app_fd_ce_dsdauso WHERE id LIKE 'test-%';
-- agent1 is known to the directory; agent2 only here, with no extension.
INSERT INTO app_fd_ce_taikhoan (id, c_userName, c_Password, c_ExtensionNumber, c_quyen) VALUES
    ('test-agent1', 'agent1', NULL, '1001', 'joget_agent1'),
    ('test-agent2', 'agent2', 'agent2-pass', NULL, 'joget_agent2');
INSERT INTO app_fd_ce_user (id, c_username, c_pwd) VALUES ('test-user1', 'joget_agent1', 'joget-pass1');
INSERT INTO app_fd_ce_dsdauso (id, c_dauso, c_trunk) VALUES ('test-dauso1', '09', '7');
-- agent3's extension is set through a MySql_WebRTC stored query.
INSERT INTO app_fd_ce_taikhoan (id, c_userName, c_Password, c_ExtensionNumber, c_quyen) VALUES ('test-agent3', 'agent3', NULL, NULL, NULL);

-- Sales: customers, a ticket, a child table of contacts, a table of options, code-email ids, stored SMS.
DELETE FROM app_fd_sp_khachhang WHERE id LIKE 'test-%';
DELETE FROM app_fd_sp_tickets WHERE id LIKE 'test-%';
DELETE FROM app_fd_sp_su_code_email WHERE c_label LIKE 'Test %';
DELETE FROM app_fd_sp_sms WHERE id LIKE 'test-%';
DELETE FROM app_fd_sp_core WHERE id LIKE 'test-%';
DELETE FROM app_fd_sp_core_connstr WHERE id LIKE 'test-%';
INSERT INTO app_fd_sp_khachhang (id, c_cif, c_hoten, c_phone, c_email, c_masothue, c_diachi, c_gioitinh) VALUES
    ('test-kh1', 'CIF001', 'Nguyễn Văn A', '0901000001', 'a@example.com', 'MST001', '1 Lê Lợi', 'M'),
    ('test-kh2', 'CIF002', 'Trần Thị B', '0901000002', 'b@example.com', 'MST002', '2 Trần Hưng Đạo', 'F');
INSERT INTO app_fd_sp_tickets (id, c_MaTicket, c_fkKH, c_tieude, c_trangthai) VALUES ('test-tk1', 'TK001', 'test-kh1', 'Mở thẻ', 'open');
CREATE TABLE IF NOT EXISTS app_fd_sp_lienhe (id varchar(255) PRIMARY KEY, dateCreated datetime, c_fk_kh varchar(255), c_ten varchar(255), c_phone varchar(255));
DELETE FROM app_fd_sp_lienhe;
INSERT INTO app_fd_sp_lienhe (id, dateCreated, c_fk_kh, c_ten, c_phone) VALUES
    ('test-lh1', NOW(), 'test-kh1', 'Người thân 1', '0902000001'),
    ('test-lh2', NOW(), 'test-kh1', 'Người thân 2', '0902000002'),
    ('test-lh3', NOW(), 'test-kh2', 'Người thân 3', '0902000003');
CREATE TABLE IF NOT EXISTS app_fd_sp_gioitinh (id varchar(255) PRIMARY KEY, c_value varchar(255), c_label varchar(255));
DELETE FROM app_fd_sp_gioitinh;
INSERT INTO app_fd_sp_gioitinh (id, c_value, c_label) VALUES ('test-gt1', 'M', 'Nam'), ('test-gt2', 'F', 'Nữ');
INSERT INTO app_fd_sp_su_code_email (id, c_label, c_type, c_table_name, c_id_lien_ket) VALUES
    ('{hoten}', 'Test KH - Họ tên', '', '', ''),
    ('{lienhe}', 'Test KH - Người liên hệ', 'Table', 'sp_lienhe', 'fk_kh'),
    ('{gioitinh}', 'Test KH - Giới tính', 'SelectBox', 'sp_gioitinh', 'value'),
    ('{tieude}', 'Test Ticket - Tiêu đề', '', '', '');
INSERT INTO app_fd_sp_sms (id, c_idTicket, c_phone, c_content, c_status, dateCreated) VALUES
    ('test-sms-stored', 'test-tk1', '0901000002', 'Nhắc lịch hẹn', 'new', NOW());

-- Stored queries: one for each connection type; Oracle is not reachable on 127.0.0.1:1.
INSERT INTO app_fd_sp_core_connstr (id, c_type, c_connectionString) VALUES
    ('test-cn-mysql', 'MySql', 'Server=127.0.0.1;Port=3306;Database=jwdb;Uid=jwdb;Pwd=jwdb;SslMode=None'),
    ('test-cn-pg', 'PostgreSQL', 'Host=127.0.0.1;Port=5432;Database=omni_channel;Username=omni_channel;Password=omni_channel'),
    ('test-cn-webrtc', 'MySql_WebRTC', 'Server=127.0.0.1;Port=3306;Database=jwdb;Uid=jwdb;Pwd=jwdb;SslMode=None'),
    ('test-cn-oracle', 'Oracle', 'Data Source=127.0.0.1:1/none;User Id=u;Password=p'),
    ('test-cn-combined', 'Combined', '[{"Oracle": "Data Source=127.0.0.1:1/none;User Id=u;Password=p", "MySQL": "Server=127.0.0.1;Port=3306;Database=jwdb;Uid=jwdb;Pwd=jwdb;SslMode=None"}]');
INSERT INTO app_fd_sp_core (id, c_query, c_temp, c_type) VALUES
    ('test-q-mysql', 'select c_cif as CUSTOMER_NO, c_hoten from jwdb.app_fd_sp_khachhang where c_cif = {cif}', '{"cif": ""}', 'test-cn-mysql'),
    ('test-q-pg', 'select current_database() as db, {note}::text as note', '{"note": ""}', 'test-cn-pg'),
    ('test-q-webrtc', 'update jwdb.app_fd_ce_taikhoan set c_ExtensionNumber = {ext} where c_userName = {agent}', '{"ext": "", "agent": ""}', 'test-cn-webrtc'),
    ('test-q-oracle', 'select CUSTOMER_NO from customers where CUSTOMER_NO = {cif}', '{"cif": ""}', 'test-cn-oracle'),
    ('test-q-combined', '[{"MySQL": "test-q-mysql", "Oracle": "test-q-oracle"}]', '{"cif": ""}', 'test-cn-combined');
