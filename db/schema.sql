-- Database, user and tables of Biometric Service Application (MariaDB / MySQL).
-- Load as root: mariadb < db/schema.sql
CREATE DATABASE IF NOT EXISTS biometric_db;
CREATE USER IF NOT EXISTS 'biometric'@'localhost' IDENTIFIED BY 'biometric';
GRANT ALL PRIVILEGES ON biometric_db.* TO 'biometric'@'localhost';
USE biometric_db;

CREATE TABLE IF NOT EXISTS biometric_access_devices (
  device_id INT AUTO_INCREMENT PRIMARY KEY,
  device_name VARCHAR(100) NOT NULL,
  device_ip VARCHAR(45) NOT NULL,
  device_port INT NOT NULL DEFAULT 4370,
  device_number INT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS biometric_act_logs (
  id INT AUTO_INCREMENT PRIMARY KEY,
  action_done VARCHAR(255) NOT NULL,
  date_time DATETIME NOT NULL
);

CREATE TABLE IF NOT EXISTS biometric_access_logs_complete (
  id INT AUTO_INCREMENT PRIMARY KEY,
  device_id INT NOT NULL,
  user_number VARCHAR(50) NOT NULL,
  verify_mode INT NOT NULL,
  in_out_mode INT NOT NULL,
  date_time DATETIME NOT NULL,
  work_code VARCHAR(50) NOT NULL,
  transferred TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS biometric_access_logs (
  id INT AUTO_INCREMENT PRIMARY KEY,
  device_id INT NOT NULL,
  user_number VARCHAR(50) NOT NULL,
  verify_mode INT NOT NULL,
  in_out_mode INT NOT NULL,
  date_time DATETIME NOT NULL,
  work_code VARCHAR(50) NOT NULL
);
