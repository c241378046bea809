-- Sample partners (banks) for examples/FtxHost and the tests, one per kind of client the rules
-- tell apart. No operation adds partners: an operator enters the real ones into these two tables
-- of a store that FtxDbContext has created, for example
--   sqlite3 ftx.db < examples/FtxHost/sample-partners.sql

INSERT OR IGNORE INTO partner (id, clearing_number, bic, name, city) VALUES
    ('DEMOEBICS', 9001, 'DEMOCHZZ', 'Demo Bank EBICS', 'Zurich'),
    ('DEMOEBANK', 9002, 'DEMOCHBB', 'Demo Bank E-Banking', 'Bern');

INSERT OR IGNORE INTO partner_protocol (partner_id, protocol_type, auth_mode, name, needs_secure_client, needs_local_ftx) VALUES
    ('DEMOEBICS', 1, 8, 'EBICS', 0, 0),
    ('DEMOEBICS', 1, 11, 'EBICS certificate', 1, 0),
    ('DEMOEBANK', 8, 2, 'Matrix card', 0, 1),
    ('DEMOEBANK', 8, 0, 'Soft certificate', 1, 1);

-- UBS OFX, PayNet, Avaloq and MBSIP banks, served by the stand-ins of stubs/Banks (Avaloq's partner id
-- is the bank id whose host isclnt.config.txt may override).
INSERT OR IGNORE INTO partner (id, clearing_number, bic, name, city) VALUES
    ('DEMOUBS', 230, 'DEMOCHUB', 'Demo Bank UBS OFX', 'Zurich'),
    ('DEMOPAYNET', 9003, 'DEMOCHPN', 'Demo PayNet', 'Zurich'),
    ('769', 769, 'DEMOCHAV', 'Demo Bank Avaloq', 'Basel'),
    ('DEMOMBSIP', 9004, 'DEMOATMB', 'Demo Bank MBS-IP', 'Vienna');

INSERT OR IGNORE INTO partner_protocol (partner_id, protocol_type, auth_mode, name, needs_secure_client, needs_local_ftx) VALUES
    ('DEMOUBS', 3, 4, 'Offline card reader', 0, 0),
    ('DEMOPAYNET', 18, 7, 'User id and password', 0, 0),
    ('769', 19, 1, 'mTAN', 0, 0),
    ('DEMOMBSIP', 20, 7, 'User id and password', 0, 0);
