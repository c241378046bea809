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

-- One contract per bank for the stand-ins (README: stubs/Banks with stubs/Banks/data/<bank>): UBS OFX, PayNet and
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

-- CyberIbis, Sobaco, EFinance and Alsaria banks, each with a sample contract, served
-- by the stand-ins of stubs/Banks (data/<bank>); a partner's id is its bank id, whose section of
-- isclnt.config.txt points the job at the stand-in.
-- CyberIbis: a bank on the shared CyberIbis host and its contract 700100; the job asks for the password
-- and the code of the printed list through the batch's user input.
INSERT OR IGNORE INTO partner (id, clearing_number, bic, name, city) VALUES ('6964', 6964, 'DEMOCHCI', 'Demo Bank CyberIbis', 'Zuzwil');
INSERT OR IGNORE INTO partner_protocol (partner_id, protocol_type, auth_mode, name, needs_secure_client, needs_local_ftx) VALUES
    ('6964', 10, 2, 'Printed code list', 0, 0);
INSERT OR IGNORE INTO contract (id, number, description, type, auth_mode, init_state, bank_id, bank_name, bank_ort) VALUES
    ('c1be1b15-0000-4000-8000-000000000b06', '700100', 'CyberIbis sample', 10, 2, 0, '6964', 'Demo Bank CyberIbis', 'Zuzwil');

-- Sobaco: contract 8001002 of a user with two contracts, logging in with mTAN; the job asks for the
-- password (none stored; the contract number is the user name) and for the mTAN through the batch's
-- user input. Its account list is a file of format SBO.ACC.LIST that the caller attaches to the item.
INSERT OR IGNORE INTO partner (id, clearing_number, bic, name, city) VALUES ('8252', 8252, 'DEMOCHSO', 'Demo Bank Sobaco', 'Geneve');
INSERT OR IGNORE INTO partner_protocol (partner_id, protocol_type, auth_mode, name, needs_secure_client, needs_local_ftx) VALUES
    ('8252', 11, 1, 'mTAN', 0, 0);
INSERT OR IGNORE INTO contract (id, number, description, type, auth_mode, init_state, bank_id, bank_name, bank_ort) VALUES
    ('50bac000-0000-4000-8000-000000000b08', '8001002', 'Sobaco sample', 11, 1, 0, '8252', 'Demo Bank Sobaco', 'Geneve');

-- EFinance: e-finance contract 100200300 with a card reader; the job asks for password and user id,
-- then for the reader's answer to the bank's challenge, through the batch's user input.
INSERT OR IGNORE INTO partner (id, clearing_number, bic, name, city) VALUES ('9000', 9000, 'DEMOCHEF', 'Demo Bank EFinance', 'Bern');
INSERT OR IGNORE INTO partner_protocol (partner_id, protocol_type, auth_mode, name, needs_secure_client, needs_local_ftx) VALUES
    ('9000', 4, 4, 'Card reader', 0, 0);
INSERT OR IGNORE INTO contract (id, number, description, type, auth_mode, init_state, bank_id, bank_name, bank_ort) VALUES
    ('ef000000-0000-4000-8000-000000000b11', '100200300', 'EFinance sample', 4, 4, 0, '9000', 'Demo Bank EFinance', 'Bern');

-- Alsaria: contract 55501 with its password stored and a strike-off list, whose next code the job
-- asks through the batch's user input; contract 55502 logs in with a smart card, which is a device:
-- its login ends with "No smart card found.".
INSERT OR IGNORE INTO partner (id, clearing_number, bic, name, city) VALUES ('8307', 8307, 'DEMOCHAL', 'Demo Bank Alsaria', 'Lugano');
INSERT OR IGNORE INTO partner_protocol (partner_id, protocol_type, auth_mode, name, needs_secure_client, needs_local_ftx) VALUES
    ('8307', 15, 2, 'Strike-off list', 0, 0),
    ('8307', 15, 3, 'Smart card', 1, 1);
INSERT OR IGNORE INTO contract (id, number, description, type, auth_mode, init_state, bank_id, bank_name, bank_ort, protocol_data) VALUES
    ('a15a0000-0000-4000-8000-000000000b12', '55501', 'Alsaria sample', 15, 2, 0, '8307', 'Demo Bank Alsaria', 'Lugano',
     '<ContractBaseDTO i:type="AlsariaContractDTO" xmlns="http://schemas.datacontract.org/2004/07/Sellaza.Epayment.Ftx.InternalContracts" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"><Password>Lugano-5</Password></ContractBaseDTO>'),
    ('a15a0000-0000-4000-8000-000000000b13', '55502', 'Alsaria smart card sample', 15, 3, 0, '8307', 'Demo Bank Alsaria', 'Lugano', NULL);

-- Finnova (its test bank, clearing number 445), DirectNet, EvvizaNet and SellazaEBanking (the model bank
-- 444) banks, served by the stand-ins of stubs/Banks, with one sample contract each: the contracts and
-- passwords of the stand-ins' seed folders (stubs/Banks/data/<bank>). The partner id is the bank id
-- whose section of isclnt.config.txt points the job at the stand-in.
INSERT OR IGNORE INTO partner (id, clearing_number, bic, name, city) VALUES
    ('445', 445, 'DEMOCHFN', 'Demo Bank Finnova', 'Lenzburg'),
    ('DEMODXI', 4835, 'DEMOCHDX', 'Demo Bank DirectNet', 'Zurich'),
    ('DEMOEVZ', 767, 'DEMOCHEV', 'Demo Bank EvvizaNet', 'Lausanne'),
    ('444', 444, 'DEMOCHSE', 'Demo Model Bank', 'Bern');

INSERT OR IGNORE INTO partner_protocol (partner_id, protocol_type, auth_mode, name, needs_secure_client, needs_local_ftx) VALUES
    ('445', 9, 1, 'mTAN', 0, 0),
    ('445', 9, 0, 'Soft certificate', 1, 0),
    ('DEMODXI', 5, 1, 'mTAN', 0, 0),
    ('DEMOEVZ', 12, 1, 'SMS', 0, 0),
    ('DEMOEVZ', 12, 10, 'Mobile app', 0, 0),
    ('444', 8, 1, 'mTAN', 0, 0),
    ('444', 8, 9, 'E-Matrix', 0, 0),
    ('444', 8, 0, 'Soft certificate', 1, 0),
    ('444', 8, 3, 'Hardware token', 1, 0);

INSERT OR IGNORE INTO contract (id, number, type, auth_mode, init_state, bank_id, bank_name, bank_ort, protocol_data) VALUES
    ('00000000-0000-0000-0007-000000004711', '4711', 9, 1, 2, '445', 'Demo Bank Finnova', 'Lenzburg',
     '<ContractBaseDTO i:type="FinnovaStandardContractDTO" xmlns="http://schemas.datacontract.org/2004/07/Sellaza.Epayment.Ftx.InternalContracts" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"><Password>geheim1</Password></ContractBaseDTO>'),
    ('00000000-0000-0000-0009-000000123456', 'DN123456', 5, 1, 2, 'DEMODXI', 'Demo Bank DirectNet', 'Zurich',
     '<ContractBaseDTO i:type="DirectNetContractDTO" xmlns="http://schemas.datacontract.org/2004/07/Sellaza.Epayment.Ftx.InternalContracts" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"><Password>geheim123</Password></ContractBaseDTO>'),
    ('00000000-0000-0000-0010-000000001001', 'EV1001', 12, 1, 2, 'DEMOEVZ', 'Demo Bank EvvizaNet', 'Lausanne',
     '<ContractBaseDTO i:type="EvvizaNetContractDTO" xmlns="http://schemas.datacontract.org/2004/07/Sellaza.Epayment.Ftx.InternalContracts" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"><Password>geheim12</Password></ContractBaseDTO>'),
    ('00000000-0000-0000-0013-000000004711', '4711', 8, 1, 2, '444', 'Demo Model Bank', 'Bern',
     '<ContractBaseDTO i:type="SellazaEBankingStandardContractDTO" xmlns="http://schemas.datacontract.org/2004/07/Sellaza.Epayment.Ftx.InternalContracts" xmlns:i="http://www.w3.org/2001/XMLSchema-instance"><Password>geheim12</Password></ContractBaseDTO>');
