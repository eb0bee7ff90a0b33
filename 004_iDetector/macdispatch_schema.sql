-- Schema of the MAC address dispatch database (MACDispatcher.cs, TB*.cs).
-- Load with: mariadb < macdispatch_schema.sql
CREATE DATABASE IF NOT EXISTS macdispatch_schema;
USE macdispatch_schema;

CREATE TABLE IF NOT EXISTS tb_location_map (
    pk_nLocation_key INT NOT NULL,
    sLocation_value CHAR(8) NOT NULL,
    PRIMARY KEY (pk_nLocation_key)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS tb_power_user (
    pk_npower_id INT NOT NULL,
    nexecutable_code INT NOT NULL,
    sdescriptive_power VARCHAR(255) NULL,
    PRIMARY KEY (pk_npower_id)
) ENGINE=InnoDB;

-- One range of MAC addresses per server: nmac_dispatching is the next one not yet put in the pool.
CREATE TABLE IF NOT EXISTS tb_server_info (
    pk_sserver_id INT NOT NULL AUTO_INCREMENT,
    fk_nlocation_key INT NOT NULL,
    nmac_dispatching BIGINT NOT NULL,
    nmac_max BIGINT NOT NULL,
    nmac_min BIGINT NOT NULL,
    sserver_Mac CHAR(24) NOT NULL,
    PRIMARY KEY (pk_sserver_id),
    CONSTRAINT tb_server_info_ibfk_1 FOREIGN KEY (fk_nlocation_key) REFERENCES tb_location_map (pk_nLocation_key)
) ENGINE=InnoDB;

-- The pool of MAC addresses ready to be handed out.
CREATE TABLE IF NOT EXISTS tb_available_mac (
    pk_nmac_id BIGINT NOT NULL,
    fk_sserver_id INT NOT NULL,
    PRIMARY KEY (pk_nmac_id),
    KEY fk_sserver_id (fk_sserver_id)
) ENGINE=InnoDB;

CREATE TABLE IF NOT EXISTS tb_user_info (
    pk_nuser_id TINYINT UNSIGNED NOT NULL AUTO_INCREMENT,
    fk_nLocation_key INT NOT NULL,
    fk_npower_id INT NOT NULL,
    lCurPCMAC BIGINT NULL,
    nisOnLine TINYINT(2) NULL,
    sdepartment VARCHAR(255) NULL,
    sname VARCHAR(255) NOT NULL,
    spwd VARCHAR(255) NOT NULL,
    sUserName VARCHAR(255) NULL,
    timestamp BIGINT(20) NULL,
    PRIMARY KEY (pk_nuser_id),
    CONSTRAINT tb_user_info_ibfk_1 FOREIGN KEY (fk_nLocation_key) REFERENCES tb_location_map (pk_nLocation_key),
    CONSTRAINT fk_powerId FOREIGN KEY (fk_npower_id) REFERENCES tb_power_user (pk_npower_id)
) ENGINE=InnoDB;

-- Operation log: nop_type 3 = MAC being written, 4 = MAC written.
CREATE TABLE IF NOT EXISTS tb_operator_record (
    pk_nid INT UNSIGNED NOT NULL AUTO_INCREMENT,
    dtop_time DATETIME NOT NULL,
    fk_nmac_id BIGINT NOT NULL,
    fk_nuser_id TINYINT UNSIGNED NOT NULL,
    nop_type TINYINT(3) NOT NULL,
    PRIMARY KEY (pk_nid),
    CONSTRAINT fk_userid FOREIGN KEY (fk_nuser_id) REFERENCES tb_user_info (pk_nuser_id)
) ENGINE=InnoDB;
