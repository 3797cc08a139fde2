create table pc_Doc (
	id integer primary key,
	name text,
	description text,
	uri text unique,
	image text,
	lastUsed text,
	timesUsed real,
	rank integer,
	tag text,
	note text,
	search text,
	status text
);
create table pc_Package (
	id integer primary key,
	name text,
	icon text,
	notes text
);
create table pc_PackageList (
	id integer primary key,
	doc integer,
	package integer
);
create table pc_Property (
	id integer primary key,
	name text,
	val text
);
create table pc_UniqueId (
	id integer primary key,
	nextid integer
);
create table pc_Contact (
	id integer primary key,
	displayName text,
	email text,
	lastSent text
);
create table pc_Delivery (
	id integer primary key,
	package integer,
	contact integer,
	subject text,
	message text,
	style text,
	time text
);
insert into pc_UniqueId (id, nextid) values (1, 2);
insert into pc_Property (id, name, val) values (0, 'schema.version', '1002');
