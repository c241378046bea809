-- Schema of the FTX data store (SQLite). FtxDbContext runs this file once, when it opens a
-- database that has no tables yet.

CREATE TABLE IF NOT EXISTS protocol (
    type INTEGER PRIMARY KEY,
    name TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS authentication_method (
    type INTEGER PRIMARY KEY,
    name TEXT NOT NULL,
    needs_hardware_token INTEGER NOT NULL DEFAULT 0,
    needs_personal_data INTEGER NOT NULL DEFAULT 0,
    has_keys INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS partner (
    id TEXT PRIMARY KEY,
    clearing_number INTEGER NOT NULL DEFAULT 0,
    bic TEXT,
    name TEXT NOT NULL,
    city TEXT
);

-- The protocols a partner offers, one row per authentication mode; name is the text shown for it.
CREATE TABLE IF NOT EXISTS partner_protocol (
    partner_id TEXT NOT NULL REFERENCES partner(id),
    protocol_type INTEGER NOT NULL REFERENCES protocol(type),
    auth_mode INTEGER NOT NULL REFERENCES authentication_method(type),
    name TEXT,
    needs_secure_client INTEGER NOT NULL DEFAULT 0,
    needs_local_ftx INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (partner_id, protocol_type, auth_mode)
);

CREATE TABLE IF NOT EXISTS proxy (
    id TEXT PRIMARY KEY,
    name TEXT NOT NULL,
    host TEXT,
    port INTEGER NOT NULL DEFAULT 0,
    userid TEXT,
    password TEXT
);

-- protocol_data holds the protocol-specific part (a ContractBaseDTO as XML), meta_data the
-- contract's set-up pages (MetaDataPageDTO list as XML).
CREATE TABLE IF NOT EXISTS contract (
    id TEXT PRIMARY KEY,
    number TEXT,
    description TEXT,
    type INTEGER NOT NULL,
    auth_mode INTEGER NOT NULL,
    hardware_token_type INTEGER,
    hardware_token_name TEXT,
    init_state INTEGER NOT NULL,
    bank_id TEXT,
    bank_name TEXT,
    bank_ort TEXT,
    last_connection TEXT,
    last_message TEXT,
    last_message_read INTEGER NOT NULL DEFAULT 0,
    needs_trusted_client INTEGER NOT NULL DEFAULT 0,
    needs_local_ftx INTEGER NOT NULL DEFAULT 0,
    with_proxy_setup INTEGER NOT NULL DEFAULT 0,
    proxy_id TEXT REFERENCES proxy(id),
    host TEXT,
    port INTEGER NOT NULL DEFAULT 0,
    can_retry_init INTEGER NOT NULL DEFAULT 0,
    user_id TEXT,
    protocol_data TEXT,
    meta_data TEXT
);

CREATE TABLE IF NOT EXISTS session (
    contract_id TEXT NOT NULL REFERENCES contract(id),
    type INTEGER NOT NULL,
    name TEXT,
    session_group INTEGER NOT NULL,
    is_allowed INTEGER NOT NULL DEFAULT 0,
    is_active INTEGER NOT NULL DEFAULT 0,
    sequence_number INTEGER NOT NULL DEFAULT 0,
    sequence_error_at TEXT,
    expected_sequence_number INTEGER NOT NULL DEFAULT 0,
    sent_sequence_number INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (contract_id, type)
);

CREATE TABLE IF NOT EXISTS file (
    id TEXT PRIMARY KEY,
    contract_id TEXT,
    parent_id TEXT,
    original_name TEXT,
    original_path TEXT,
    original_short_name TEXT,
    original_short_path TEXT,
    format TEXT,
    original_last_modified TEXT,
    original_file_size INTEGER NOT NULL DEFAULT 0,
    check_sum TEXT,
    is_locked INTEGER NOT NULL DEFAULT 0,
    secure INTEGER NOT NULL DEFAULT 0,
    ftx_filename TEXT NOT NULL,
    created_at TEXT NOT NULL
);

CREATE TABLE IF NOT EXISTS attachment (
    parent_id TEXT NOT NULL,
    file_id TEXT NOT NULL REFERENCES file(id),
    tag TEXT,
    PRIMARY KEY (parent_id, file_id)
);

CREATE TABLE IF NOT EXISTS batch_log (
    id TEXT PRIMARY KEY,
    created_at TEXT NOT NULL,
    modified_at TEXT NOT NULL,
    contract_id TEXT NOT NULL,
    started_at TEXT,
    finished_at TEXT,
    state INTEGER NOT NULL,
    callback_url TEXT,
    log_id TEXT,
    keep_open INTEGER NOT NULL DEFAULT 0,
    login_token TEXT,
    session_handle TEXT,
    idle_semaphore TEXT
);

CREATE TABLE IF NOT EXISTS batch_log_item (
    id TEXT PRIMARY KEY,
    batch_log_id TEXT NOT NULL REFERENCES batch_log(id),
    created_at TEXT NOT NULL,
    modified_at TEXT NOT NULL,
    started_at TEXT,
    finished_at TEXT,
    sequence INTEGER NOT NULL DEFAULT 0,
    type INTEGER NOT NULL,
    state INTEGER NOT NULL,
    transfer_id TEXT,
    detail_info TEXT,
    parameter TEXT,
    file_ids TEXT
);

-- The dialog a running batch waits on: the question (request) and, once given, the answer,
-- each a MetaXchangeDTO as XML.
CREATE TABLE IF NOT EXISTS user_input (
    batch_log_id TEXT PRIMARY KEY REFERENCES batch_log(id),
    id TEXT NOT NULL,
    contract_id TEXT,
    semaphore TEXT,
    request TEXT NOT NULL,
    answer TEXT
);

-- The protocols and authentication methods are those of ContractTypeDTO and AuthModeDTO.
INSERT OR IGNORE INTO protocol (type, name) VALUES
    (0, 'InterSystem'), (1, 'EBICS'), (3, 'UBS OFX'), (4, 'E-Finance'), (5, 'DirectNet'), (6, 'SBS 5'),
    (8, 'Sellaza E-Banking'), (9, 'Finnova'), (10, 'CyberIbis'), (11, 'Sobaco'), (12, 'EvvizaNet'),
    (13, 'DataLink'), (14, 'Onba'), (15, 'Alsaria'), (16, 'Alvier'), (17, 'YellowBill'), (18, 'PayNet'),
    (19, 'Avaloq'), (20, 'MBSIP');

INSERT OR IGNORE INTO authentication_method (type, name, needs_hardware_token, needs_personal_data, has_keys) VALUES
    (0, 'Soft certificate', 0, 1, 1), (1, 'mTAN', 0, 1, 0), (2, 'Matrix', 0, 1, 0),
    (3, 'Hardware token (connected)', 1, 1, 0), (4, 'Hardware token (not connected)', 1, 1, 0),
    (5, 'Key file (not persistent)', 0, 1, 1), (6, 'Key file (persistent)', 0, 1, 1),
    (7, 'User id and password', 0, 1, 0), (8, 'EBICS', 0, 1, 1), (9, 'E-Matrix', 0, 1, 0),
    (10, 'PhotoTAN', 0, 1, 0), (11, 'EBICS certificate', 0, 1, 1);
