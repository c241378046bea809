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

-- One contract per bank for the stand-ins (README: stubs/Banks with stubs/Banks/seed): UBS OFX, PayNet and
-- Avaloq reach theirs through isclnt.config.txt beside FtxHost.exe, MBSIP through the contract's host and port.
INSERT OR IGNORE INTO contract (id, number, type, auth_mode, init_state, bank_id, bank_name, bank_ort, host, port, protocol_data) VALUES
    ('26000000-0000-0000-0000-000000000001', '100-200300', 3, 4, 2, 'DEMOUBS', 'Demo Bank UBS OFX', 'Zurich', NULL, 0,
     '<ContractBaseDTO i:type="UbsOfxContractDTO" xmlns="http://schemas.datacontract.org/2004/07/Sellaza.Epayment.Ftx.InternalContracts" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"/>'),
    ('26000000-0000-0000-0000-000000000002', '4711', 18, 7, 2, 'DEMOPAYNET', 'Demo PayNet', 'Zurich', NULL, 0,
     '<ContractBaseDTO i:type="PayNetContractDTO" xmlns="http://schemas.datacontract.org/2004/07/Sellaza.Epayment.Ftx.InternalContracts" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"><CertificateFileId>00000000-0000-0000-0000-000000000000</CertificateFileId><CertificatePass i:nil="true"/><Password>secret</Password><UserId i:nil="true"/></ContractBaseDTO>'),
    ('26000000-0000-0000-0000-000000000003', 'avq-user', 19, 1, 2, '769', 'Demo Bank Avaloq', 'Basel', NULL, 0,
     '<ContractBaseDTO i:type="AvaloqContractDTO" xmlns="http://schemas.datacontract.org/2004/07/Sellaza.Epayment.Ftx.InternalContracts" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"><Password>secret</Password></ContractBaseDTO>'),
    ('26000000-0000-0000-0000-000000000004', 'KB1234', 20, 7, 2, 'DEMOMBSIP', 'Demo Bank MBS-IP', 'Vienna', 'localhost', 8944,
     '<ContractBaseDTO i:type="MbsipContractDTO" xmlns="http://schemas.datacontract.org/2004/07/Sellaza.Epayment.Ftx.InternalContracts" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"><Password>pw-26</Password><UserID>RZ01</UserID></ContractBaseDTO>');
