-- Membership and roles: the tables of the site's membership and role providers.
CREATE TABLE Membership_Users (UserName varchar(256) PRIMARY KEY, Email varchar(256), PasswordHash varchar(128) NOT NULL,
  PasswordSalt varchar(64) NOT NULL, PasswordQuestion varchar(256), IsApproved boolean NOT NULL DEFAULT true,
  CreationDate timestamp NOT NULL DEFAULT now());
CREATE TABLE Membership_Roles (RoleName varchar(256) PRIMARY KEY);
CREATE TABLE Membership_UsersInRoles (UserName varchar(256) REFERENCES Membership_Users ON DELETE CASCADE,
  RoleName varchar(256) REFERENCES Membership_Roles ON DELETE CASCADE, PRIMARY KEY (UserName, RoleName));
