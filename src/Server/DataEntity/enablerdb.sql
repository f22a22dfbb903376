-- Enabler database (SQLite): the tables the wetstock reports read.

CREATE TABLE Periods (
	Period_ID INTEGER PRIMARY KEY,
	Period_Type INTEGER NOT NULL,          -- 2: daily period
	Period_Create_TS DATETIME NOT NULL,
	Period_Close_DT DATETIME NOT NULL
);

CREATE TABLE Pumps (
	Pump_ID INTEGER PRIMARY KEY,
	Volume_Decimals INTEGER NOT NULL
);

CREATE TABLE Grades (
	Grade_ID INTEGER PRIMARY KEY,
	Grade_Name TEXT NOT NULL
);

CREATE TABLE Tanks (
	Tank_ID INTEGER PRIMARY KEY,
	Tank_Number INTEGER NOT NULL,
	Grade_ID INTEGER NOT NULL REFERENCES Grades(Grade_ID),
	Capacity DECIMAL NOT NULL,
	Gain_Tolerance_Vol DECIMAL NOT NULL,   -- volume
	Loss_Tolerance_Vol DECIMAL NOT NULL,   -- volume
	Gain_Tolerance DECIMAL NOT NULL,       -- percentage of pump use
	Loss_Tolerance DECIMAL NOT NULL,       -- percentage of pump use
	StrappedTankID INTEGER REFERENCES Tanks(Tank_ID)   -- the tank this one is strapped to
);

CREATE TABLE Tank_History (
	Period_ID INTEGER NOT NULL REFERENCES Periods(Period_ID),
	Tank_ID INTEGER NOT NULL REFERENCES Tanks(Tank_ID),
	Open_DipStock DECIMAL NOT NULL,
	Close_DipStock DECIMAL NOT NULL,
	Transfer_In DECIMAL NOT NULL DEFAULT 0,
	Transfer_Out DECIMAL NOT NULL DEFAULT 0,
	PumpUse_By_Deliveries DECIMAL NOT NULL DEFAULT 0,
	PRIMARY KEY (Period_ID, Tank_ID)
);

CREATE TABLE Tank_Delivery (
	Tank_Delivery_ID INTEGER PRIMARY KEY,
	Period_ID INTEGER NOT NULL REFERENCES Periods(Period_ID),
	Tank_ID INTEGER NOT NULL REFERENCES Tanks(Tank_ID),
	Note_Number INTEGER,
	Drop_Volume DECIMAL NOT NULL
);

CREATE TABLE Tank_Variance_Reason (
	Variance_ID INTEGER PRIMARY KEY,
	Variance_Description TEXT NOT NULL
);
