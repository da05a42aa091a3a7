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
