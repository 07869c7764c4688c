-- Stand-in for the PIMS results database (Aspen PIMS writes it after a solve; in PIMS it is an Access/Jet file
-- read through OleDb). Only the tables and columns that the integrator's data sources read, in SQLite.
-- Sample: solution 1 of model "Volume Sample", reference case 1 (without the spot crude BRT) and
-- evaluation case 2 (BRT bought), one period "A".

CREATE TABLE PrModel (SolutionID INTEGER, ModelID INTEGER, ModelName TEXT);
CREATE TABLE PrCase (SolutionID INTEGER, CaseID INTEGER, ObjectiveFunction DOUBLE, SolutionStatus INTEGER);
CREATE TABLE PrPeriod (SolutionID INTEGER, CaseID INTEGER, PeriodID INTEGER, Tag TEXT);
CREATE TABLE PrStream (SolutionID INTEGER, CaseID INTEGER, StreamID INTEGER, NodeID INTEGER, Tag TEXT);
CREATE TABLE PrPurchase (SolutionID INTEGER, CaseID INTEGER, PeriodID INTEGER, StreamID INTEGER, NodeID INTEGER, Activity DOUBLE);
CREATE TABLE PrCapacity (SolutionID INTEGER, CaseID INTEGER, ModelID INTEGER, CapacityID INTEGER, Tag TEXT, Description TEXT);
CREATE TABLE PrCapacityLimit (SolutionID INTEGER, CaseID INTEGER, ModelID INTEGER, CapacityID INTEGER, PeriodID INTEGER,
    Activity DOUBLE, MarginalValue DOUBLE, MinValue DOUBLE, MaxValue DOUBLE);
CREATE TABLE PrProcessCapacity (SolutionID INTEGER, CaseID INTEGER, ModelID INTEGER, ProcessCapacityID INTEGER, Tag TEXT, Description TEXT);
CREATE TABLE PrProcessCapacityLimit (SolutionID INTEGER, CaseID INTEGER, ModelID INTEGER, ProcessCapacityID INTEGER, PeriodID INTEGER,
    Activity DOUBLE, MarginalValue DOUBLE, MinValue DOUBLE, MaxValue DOUBLE);

INSERT INTO PrModel VALUES (1, 1, 'Volume Sample');

INSERT INTO PrCase VALUES (1, 1, 125000.0, 1);
INSERT INTO PrCase VALUES (1, 2, 131500.0, 1);

INSERT INTO PrPeriod VALUES (1, 1, 1, 'A');
INSERT INTO PrPeriod VALUES (1, 2, 1, 'A');

-- streams of each case: crudes ANS, ARL, BRT and natural gas NG (not a crude of the assays)
INSERT INTO PrStream VALUES (1, 1, 1, 1, 'ANS');
INSERT INTO PrStream VALUES (1, 1, 2, 1, 'ARL');
INSERT INTO PrStream VALUES (1, 1, 3, 1, 'BRT');
INSERT INTO PrStream VALUES (1, 1, 4, 1, 'NG');
INSERT INTO PrStream VALUES (1, 2, 1, 1, 'ANS');
INSERT INTO PrStream VALUES (1, 2, 2, 1, 'ARL');
INSERT INTO PrStream VALUES (1, 2, 3, 1, 'BRT');
INSERT INTO PrStream VALUES (1, 2, 4, 1, 'NG');

INSERT INTO PrPurchase VALUES (1, 1, 1, 1, 1, 60.0);
INSERT INTO PrPurchase VALUES (1, 1, 1, 2, 1, 40.0);
INSERT INTO PrPurchase VALUES (1, 1, 1, 4, 1, 5.0);
INSERT INTO PrPurchase VALUES (1, 2, 1, 1, 1, 45.0);
INSERT INTO PrPurchase VALUES (1, 2, 1, 2, 1, 30.0);
INSERT INTO PrPurchase VALUES (1, 2, 1, 3, 1, 25.0);
INSERT INTO PrPurchase VALUES (1, 2, 1, 4, 1, 5.5);

INSERT INTO PrCapacity VALUES (1, 1, 1, 1, 'CCDU', 'Crude unit capacity');
INSERT INTO PrCapacity VALUES (1, 1, 1, 2, 'CFCC', 'FCC capacity');
INSERT INTO PrCapacity VALUES (1, 2, 1, 1, 'CCDU', 'Crude unit capacity');
INSERT INTO PrCapacity VALUES (1, 2, 1, 2, 'CFCC', 'FCC capacity');
INSERT INTO PrCapacityLimit VALUES (1, 1, 1, 1, 1, 100.0, 2.5, 0.0, 100.0);
INSERT INTO PrCapacityLimit VALUES (1, 1, 1, 2, 1, 30.0, 0.0, 0.0, 40.0);
INSERT INTO PrCapacityLimit VALUES (1, 2, 1, 1, 1, 100.0, 3.1, 0.0, 100.0);
INSERT INTO PrCapacityLimit VALUES (1, 2, 1, 2, 1, 40.0, 0.8, 0.0, 40.0);

INSERT INTO PrProcessCapacity VALUES (1, 1, 1, 1, 'SULF', 'Sulfur in fuel oil');
INSERT INTO PrProcessCapacity VALUES (1, 1, 1, 2, 'RVPG', 'RVP of gasoline');
INSERT INTO PrProcessCapacity VALUES (1, 2, 1, 1, 'SULF', 'Sulfur in fuel oil');
INSERT INTO PrProcessCapacity VALUES (1, 2, 1, 2, 'RVPG', 'RVP of gasoline');
INSERT INTO PrProcessCapacityLimit VALUES (1, 1, 1, 1, 1, 0.5, -1.2, NULL, 0.5);
INSERT INTO PrProcessCapacityLimit VALUES (1, 1, 1, 2, 1, 7.0, 0.0, 5.0, 9.0);
INSERT INTO PrProcessCapacityLimit VALUES (1, 2, 1, 1, 1, 0.42, 0.0, NULL, 0.5);
INSERT INTO PrProcessCapacityLimit VALUES (1, 2, 1, 2, 1, 5.0, 0.4, 5.0, 9.0);
