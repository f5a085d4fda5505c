-- DzImageViewer database (SQLite). Run at every start: creates what is missing, keeps what is there.
CREATE TABLE IF NOT EXISTS tbl_pictures_information (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	col_doctor_code VARCHAR,
	col_patient_code VARCHAR,
	col_capture_date DATETIME,
	col_orientation INT,
	col_orientation_org INT,
	col_pixel_length FLOAT,
	col_parts_detail_id INT,
	col_category_code INT,
	col_issue_size_width DECIMAL,
	col_issue_size_height DECIMAL,
	col_comment VARCHAR,
	col_remark VARCHAR,
	col_file_physical_name VARCHAR,
	col_file_original_name VARCHAR,
	col_file_size INT NOT NULL DEFAULT 0,
	col_file_sha256_hash VARCHAR,
	col_is_movie BIT NOT NULL DEFAULT 0,
	col_is_marked BIT NOT NULL DEFAULT 0,
	col_is_visible BIT NOT NULL DEFAULT 1,
	col_retrieve_date DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_is_trash BIT NOT NULL DEFAULT 0,
	col_trash_date DATETIME,
	col_category_name_en VARCHAR,
	col_parts_name_text VARCHAR,
	col_camera_model VARCHAR,
	col_capture_mode INT,
	col_created_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_updated_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_delete_flag BIT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tbl_patients_information (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	col_code VARCHAR,
	col_family_name VARCHAR,
	col_first_name VARCHAR,
	col_family_name_kana VARCHAR,
	col_first_name_kana VARCHAR,
	col_gender_flag INT,
	col_birth_date DATETIME,
	col_remark VARCHAR,
	col_is_visible BIT NOT NULL DEFAULT 1,
	col_created_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_updated_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_delete_flag BIT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tbl_omnidoc_patients_information (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	col_patient_id INT NOT NULL,
	col_nir VARCHAR,
	col_regime VARCHAR,
	col_created_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_updated_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_delete_flag BIT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tbl_omnidoc_regime_masters (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	col_regime VARCHAR,
	col_description VARCHAR,
	col_created_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_updated_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_delete_flag BIT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tbl_category_masters (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	col_change_classification INT NOT NULL DEFAULT 0,
	col_code INT NOT NULL,
	col_name VARCHAR,
	col_name_kana VARCHAR,
	col_created_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_updated_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_delete_flag BIT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tbl_parts_masters (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	col_name VARCHAR,
	col_name_en VARCHAR,
	col_order_number INT NOT NULL DEFAULT 0,
	col_created_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_updated_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_delete_flag BIT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tbl_parts_detail_masters (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	col_name VARCHAR,
	col_name_en VARCHAR,
	col_order_number INT NOT NULL DEFAULT 0,
	col_parts_id INT NOT NULL,
	col_created_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_updated_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_delete_flag BIT NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS tbl_picture_markings (
	id INTEGER PRIMARY KEY AUTOINCREMENT,
	col_picture_id INT NOT NULL,
	col_object_json VARCHAR,
	col_created_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_updated_at DATETIME NOT NULL DEFAULT (datetime('now', 'localtime')),
	col_delete_flag BIT NOT NULL DEFAULT 0
);

-- pictures (not deleted) with their patient and category; the two views below split it by the trash flag
CREATE VIEW IF NOT EXISTS v_pictures_information_all AS
SELECT p.id, p.col_doctor_code, p.col_patient_code, p.col_capture_date, p.col_orientation, p.col_orientation_org,
	p.col_pixel_length, p.col_parts_detail_id, p.col_category_code, c.col_name AS col_category_name, p.col_category_name_en,
	p.col_parts_name_text, p.col_comment, p.col_remark, p.col_file_physical_name, p.col_file_original_name, p.col_file_size,
	p.col_is_movie, p.col_is_marked, p.col_retrieve_date, p.col_is_trash, p.col_trash_date, p.col_camera_model,
	p.col_capture_mode, p.col_delete_flag, pt.col_family_name, pt.col_first_name, pt.col_family_name_kana,
	pt.col_first_name_kana, pt.col_birth_date, pt.col_gender_flag, pt.col_remark AS col_patient_remark,
	NULLIF(TRIM(IFNULL(pt.col_family_name, '') || ' ' || IFNULL(pt.col_first_name, '')), '') AS col_full_name,
	NULLIF(TRIM(IFNULL(pt.col_first_name, '') || ' ' || IFNULL(pt.col_family_name, '')), '') AS col_full_name_en
FROM tbl_pictures_information p
LEFT JOIN tbl_patients_information pt ON pt.col_code = p.col_patient_code AND pt.col_delete_flag = 0
LEFT JOIN tbl_category_masters c ON c.col_code = p.col_category_code AND c.col_delete_flag = 0
WHERE p.col_delete_flag = 0;
CREATE VIEW IF NOT EXISTS v_pictures_information AS SELECT * FROM v_pictures_information_all WHERE col_is_trash = 0;
CREATE VIEW IF NOT EXISTS v_pictures_information_trash AS SELECT * FROM v_pictures_information_all WHERE col_is_trash != 0;

-- one row per patient code (registered patients and codes that only pictures carry), plus a NULL row for pictures without a code
CREATE VIEW IF NOT EXISTS v_patients_picture_status AS
SELECT pt.col_code, pt.col_family_name, pt.col_first_name, pt.col_family_name_kana, pt.col_first_name_kana,
	pt.col_gender_flag, pt.col_birth_date, pt.col_remark,
	(SELECT COUNT(*) FROM v_pictures_information v WHERE v.col_patient_code = pt.col_code) AS col_pictures_num, pt.col_delete_flag
FROM tbl_patients_information pt WHERE pt.col_delete_flag = 0 AND pt.col_is_visible != 0
UNION ALL
SELECT NULLIF(v.col_patient_code, ''), NULL, NULL, NULL, NULL, NULL, NULL, NULL, COUNT(*), 0
FROM v_pictures_information v
WHERE NOT EXISTS (SELECT * FROM tbl_patients_information pt WHERE pt.col_code = v.col_patient_code AND pt.col_delete_flag = 0 AND pt.col_is_visible != 0)
GROUP BY NULLIF(v.col_patient_code, '');

-- capture dates: year (1), month (2) and day (3) rows, and one row (0) for pictures without a date
CREATE VIEW IF NOT EXISTS v_dates_picture_status AS
SELECT strftime('%Y', col_capture_date) AS col_key, CAST(strftime('%Y', col_capture_date) AS INT) AS col_year, NULL AS col_month,
	NULL AS col_day, 1 AS col_template_select_key, COUNT(*) AS col_pictures_num, 0 AS col_delete_flag
FROM v_pictures_information WHERE col_capture_date IS NOT NULL GROUP BY 1
UNION ALL
SELECT strftime('%Y%m', col_capture_date), CAST(strftime('%Y', col_capture_date) AS INT), CAST(strftime('%m', col_capture_date) AS INT),
	NULL, 2, COUNT(*), 0
FROM v_pictures_information WHERE col_capture_date IS NOT NULL GROUP BY 1
UNION ALL
SELECT strftime('%Y%m%d', col_capture_date), CAST(strftime('%Y', col_capture_date) AS INT), CAST(strftime('%m', col_capture_date) AS INT),
	CAST(strftime('%d', col_capture_date) AS INT), 3, COUNT(*), 0
FROM v_pictures_information WHERE col_capture_date IS NOT NULL GROUP BY 1
UNION ALL
SELECT '', NULL, NULL, NULL, 0, COUNT(*), 0 FROM v_pictures_information WHERE col_capture_date IS NULL HAVING COUNT(*) > 0;

-- Omnidoc regimes (French health insurance schemes)
INSERT OR IGNORE INTO tbl_omnidoc_regime_masters (id, col_regime, col_description) VALUES
	(1, '01', 'Régime général'),
	(2, '02', 'Régime agricole'),
	(3, '03', 'Régime social des indépendants'),
	(4, '90', 'Autres régimes');

-- body parts
INSERT OR IGNORE INTO tbl_parts_masters (id, col_name, col_name_en, col_order_number) VALUES
	(1, '頭頸部', 'Head and neck', 1),
	(2, '体幹', 'Trunk', 2),
	(3, '上肢', 'Upper limb', 3),
	(4, '下肢', 'Lower limb', 4);
INSERT OR IGNORE INTO tbl_parts_detail_masters (id, col_name, col_name_en, col_order_number, col_parts_id) VALUES
	(1, '頭皮', 'Scalp', 1, 1),
	(2, '顔', 'Face', 2, 1),
	(3, '頸部', 'Neck', 3, 1),
	(4, '胸部', 'Chest', 1, 2),
	(5, '腹部', 'Abdomen', 2, 2),
	(6, '背部', 'Back', 3, 2),
	(7, '上腕', 'Upper arm', 1, 3),
	(8, '前腕', 'Forearm', 2, 3),
	(9, '手', 'Hand', 3, 3),
	(10, '大腿', 'Thigh', 1, 4),
	(11, '下腿', 'Lower leg', 2, 4),
	(12, '足', 'Foot', 3, 4);
