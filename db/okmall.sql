-- OKPlatform 商城数据库（MariaDB）：表、初始店铺与存储过程
-- 载入前先选定数据库：mysql okmall < db/okmall.sql

DROP TABLE IF EXISTS okmall_wechat_app, okmall_store, okmall_banner, okmall_category, okmall_navi,
  okmall_goods, okmall_goods_pic, okmall_order_comment, okmall_coupon, okmall_user_coupon,
  okmall_address, okmall_user, okmall_user_auth_login;

CREATE TABLE okmall_wechat_app (
  id INT AUTO_INCREMENT PRIMARY KEY,
  app_id VARCHAR(64) NOT NULL UNIQUE,
  app_secret VARCHAR(64) NOT NULL DEFAULT ''
);

CREATE TABLE okmall_store (
  id INT AUTO_INCREMENT PRIMARY KEY,
  name VARCHAR(100) NOT NULL,
  wechat_app_id INT NOT NULL
);

CREATE TABLE okmall_banner (
  id INT AUTO_INCREMENT PRIMARY KEY,
  store_id INT NOT NULL,
  title VARCHAR(100) NOT NULL DEFAULT '',
  pic_url VARCHAR(255) NOT NULL DEFAULT '',
  page_url VARCHAR(255) NOT NULL DEFAULT '',
  sort INT NOT NULL DEFAULT 0
);

CREATE TABLE okmall_category (
  id INT AUTO_INCREMENT PRIMARY KEY,
  store_id INT NOT NULL,
  parent_id INT NOT NULL DEFAULT 0,
  name VARCHAR(100) NOT NULL,
  sort INT NOT NULL DEFAULT 0,
  is_show INT NOT NULL DEFAULT 1,
  is_delete INT NOT NULL DEFAULT 0
);

CREATE TABLE okmall_navi (
  id INT AUTO_INCREMENT PRIMARY KEY,
  store_id INT NOT NULL,
  name VARCHAR(100) NOT NULL DEFAULT '',
  pic_name VARCHAR(255) NOT NULL DEFAULT ''
);

-- attr：规格的 JSON 数组，如 [{"name":"500g","price":12.5,"amount":100}]，下标即 typeId
CREATE TABLE okmall_goods (
  id INT AUTO_INCREMENT PRIMARY KEY,
  store_id INT NOT NULL,
  cat_id INT NOT NULL,
  name VARCHAR(200) NOT NULL,
  price DECIMAL(10,2) NOT NULL DEFAULT 0,
  pic_url VARCHAR(255) NOT NULL DEFAULT '',
  attr TEXT NOT NULL,
  hot_cakes INT NOT NULL DEFAULT 0
);

CREATE TABLE okmall_goods_pic (
  id INT AUTO_INCREMENT PRIMARY KEY,
  goods_id INT NOT NULL,
  pic_url VARCHAR(255) NOT NULL
);

CREATE TABLE okmall_order_comment (
  id INT AUTO_INCREMENT PRIMARY KEY,
  goods_id INT NOT NULL,
  user_id INT NOT NULL,
  content VARCHAR(1000) NOT NULL DEFAULT '',
  add_time DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE okmall_coupon (
  id INT AUTO_INCREMENT PRIMARY KEY,
  store_id INT NOT NULL,
  name VARCHAR(100) NOT NULL,
  min_price DECIMAL(10,2) NOT NULL DEFAULT 0,
  sub_price DECIMAL(10,2) NOT NULL DEFAULT 0,
  is_delete INT NOT NULL DEFAULT 0
);

CREATE TABLE okmall_user_coupon (
  id INT AUTO_INCREMENT PRIMARY KEY,
  user_id INT NOT NULL,
  coupon_id INT NOT NULL,
  status INT NOT NULL DEFAULT 0
);

CREATE TABLE okmall_address (
  id INT AUTO_INCREMENT PRIMARY KEY,
  user_id INT NOT NULL,
  name VARCHAR(50) NOT NULL,
  mobile VARCHAR(20) NOT NULL,
  province_id INT NOT NULL DEFAULT 0,
  province VARCHAR(50) NOT NULL DEFAULT '',
  city_id INT NOT NULL DEFAULT 0,
  city VARCHAR(50) NOT NULL DEFAULT '',
  district_id INT NOT NULL DEFAULT 0,
  district VARCHAR(50) NOT NULL DEFAULT '',
  detail VARCHAR(255) NOT NULL DEFAULT '',
  is_default INT NOT NULL DEFAULT 0
);

CREATE TABLE okmall_user (
  id INT AUTO_INCREMENT PRIMARY KEY,
  store_id INT NOT NULL,
  type INT NOT NULL DEFAULT 1,
  username VARCHAR(100) NOT NULL DEFAULT '',
  password VARCHAR(255) NOT NULL DEFAULT '',
  auth_key VARCHAR(64) NOT NULL DEFAULT '',
  access_token VARCHAR(128) NOT NULL DEFAULT '',
  wechat_open_id VARCHAR(64) NOT NULL,
  wechat_union_id VARCHAR(64),
  nickname VARCHAR(100) NOT NULL DEFAULT '',
  avatar_url VARCHAR(255) NOT NULL DEFAULT '',
  gender INT NOT NULL DEFAULT 0,
  bangding VARCHAR(20) NOT NULL DEFAULT '',
  is_delete INT NOT NULL DEFAULT 0
);

CREATE TABLE okmall_user_auth_login (
  id INT AUTO_INCREMENT PRIMARY KEY,
  store_id INT NOT NULL,
  user_id INT NOT NULL,
  token VARCHAR(128) NOT NULL,
  login_time DATETIME NOT NULL,
  UNIQUE KEY (store_id, user_id)
);

-- 小程序 GlobalConfig.AppId 所属的店铺
INSERT INTO okmall_wechat_app (id, app_id, app_secret) VALUES (1, 'YOUR_WECHAT_APP_ID', 'YOUR_WECHAT_APP_SECRET');
INSERT INTO okmall_store (id, name, wechat_app_id) VALUES (1, 'OK Mall', 1);

-- 存储过程：参数名与 C# 传入的 @参数 一致；参数会遮住同名列，故列一律带表别名
DROP PROCEDURE IF EXISTS GetStoreInfo;
DROP PROCEDURE IF EXISTS UserInsert;
DROP PROCEDURE IF EXISTS UserAuthLoginUpdate;
DROP PROCEDURE IF EXISTS GetTokenExpriseSeconds;
DROP PROCEDURE IF EXISTS GoodsListPageGet;
DROP PROCEDURE IF EXISTS GoodsListHotGet;
DROP PROCEDURE IF EXISTS GoodsInfoGet;
DROP PROCEDURE IF EXISTS UserCouponInsertByToken;
DROP PROCEDURE IF EXISTS UserCouponGetByToken;
DROP PROCEDURE IF EXISTS GetUserAddress;
DROP PROCEDURE IF EXISTS DeleteUserAddress;

DELIMITER //

CREATE PROCEDURE GetStoreInfo(IN WechatAppId VARCHAR(64))
BEGIN
  SELECT s.* FROM okmall_store s JOIN okmall_wechat_app a ON a.id = s.wechat_app_id WHERE a.app_id = WechatAppId;
END //

-- 同一 openid 只注册一次
CREATE PROCEDURE UserInsert(IN type INT, IN username VARCHAR(100), IN password VARCHAR(255), IN Gender INT,
  IN auth_key VARCHAR(64), IN Token VARCHAR(128), IN wxOpenId VARCHAR(64), IN wxUnionId VARCHAR(64),
  IN NickName VARCHAR(100), IN AvatarUrl VARCHAR(255), IN StoreId INT)
BEGIN
  INSERT INTO okmall_user (store_id, type, username, password, auth_key, access_token, wechat_open_id, wechat_union_id, nickname, avatar_url, gender)
  SELECT StoreId, type, IFNULL(username, ''), password, auth_key, Token, wxOpenId, wxUnionId, IFNULL(NickName, ''), IFNULL(AvatarUrl, ''), IFNULL(Gender, 0)
  FROM DUAL WHERE NOT EXISTS (SELECT 1 FROM okmall_user u WHERE u.wechat_open_id = wxOpenId);
END //

CREATE PROCEDURE UserAuthLoginUpdate(IN StoreID INT, IN UserID INT, IN Token VARCHAR(128))
BEGIN
  INSERT INTO okmall_user_auth_login (store_id, user_id, token, login_time) VALUES (StoreID, UserID, Token, NOW())
  ON DUPLICATE KEY UPDATE token = Token, login_time = NOW();
END //

-- Token 已用秒数，无登录记录时为 -1
CREATE PROCEDURE GetTokenExpriseSeconds(IN StoreID INT, IN UserID INT)
BEGIN
  SELECT IFNULL((SELECT TIMESTAMPDIFF(SECOND, l.login_time, NOW()) FROM okmall_user_auth_login l
    WHERE l.store_id = StoreID AND l.user_id = UserID), -1) AS UseSecond;
END //

CREATE PROCEDURE GoodsListPageGet(IN StoreID INT, IN CatID INT, IN Page INT, IN PageSize INT)
BEGIN
  DECLARE skip INT DEFAULT (Page - 1) * PageSize;
  SELECT g.* FROM okmall_goods g WHERE g.store_id = StoreID AND g.cat_id = CatID ORDER BY g.id LIMIT skip, PageSize;
END //

CREATE PROCEDURE GoodsListHotGet(IN StoreID INT, IN Type INT)
BEGIN
  SELECT g.* FROM okmall_goods g WHERE g.store_id = StoreID AND g.hot_cakes = Type ORDER BY g.id;
END //

-- 商品、评论、轮播图三个结果集
CREATE PROCEDURE GoodsInfoGet(IN GoodsID INT)
BEGIN
  SELECT g.* FROM okmall_goods g WHERE g.id = GoodsID;
  SELECT c.* FROM okmall_order_comment c WHERE c.goods_id = GoodsID ORDER BY c.id;
  SELECT p.id, p.goods_id, p.pic_url FROM okmall_goods_pic p WHERE p.goods_id = GoodsID ORDER BY p.id;
END //

CREATE PROCEDURE UserCouponInsertByToken(IN ID INT, IN Token VARCHAR(128))
BEGIN
  INSERT INTO okmall_user_coupon (user_id, coupon_id, status)
  SELECT l.user_id, c.id, 0 FROM okmall_user_auth_login l JOIN okmall_coupon c ON c.store_id = l.store_id
  WHERE l.token = Token AND c.id = ID AND c.is_delete = 0;
END //

CREATE PROCEDURE UserCouponGetByToken(IN Token VARCHAR(128), IN Status INT)
BEGIN
  SELECT uc.coupon_id FROM okmall_user_coupon uc JOIN okmall_user_auth_login l ON l.user_id = uc.user_id
  WHERE l.token = Token AND uc.status = Status;
END //

-- Type 1：默认地址；Type 2：全部地址
CREATE PROCEDURE GetUserAddress(IN Token VARCHAR(128), IN Type INT)
BEGIN
  SELECT a.* FROM okmall_address a JOIN okmall_user_auth_login l ON l.user_id = a.user_id
  WHERE l.token = Token AND (Type = 2 OR a.is_default = 1) ORDER BY a.is_default DESC, a.id;
END //

CREATE PROCEDURE DeleteUserAddress(IN ID INT, IN Token VARCHAR(128))
BEGIN
  DELETE a FROM okmall_address a JOIN okmall_user_auth_login l ON l.user_id = a.user_id
  WHERE a.id = ID AND l.token = Token;
END //

DELIMITER ;
