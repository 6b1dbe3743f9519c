-- Schema of the CloudJourneyEntities database (PostgreSQL), applied by run.sh; safe to apply again.
CREATE TABLE IF NOT EXISTS "CloudJourney_Charges" (
    "Id" uuid PRIMARY KEY,
    "Name" text,
    "Order" integer NOT NULL,
    "Go" integer
);

CREATE TABLE IF NOT EXISTS "CloudJourney_Criteria" (
    "Id" uuid PRIMARY KEY,
    "Name" text,
    "Weight" numeric(18, 2) NOT NULL,
    "TypeAnalysis" integer NOT NULL,
    "Order" integer NOT NULL
);

CREATE TABLE IF NOT EXISTS "CloudJourney_Result" (
    "Id" uuid PRIMARY KEY,
    "IdCriteria" uuid NOT NULL REFERENCES "CloudJourney_Criteria" ("Id") ON DELETE CASCADE,
    "IdCharges" uuid NOT NULL REFERENCES "CloudJourney_Charges" ("Id") ON DELETE CASCADE,
    "Value" integer NOT NULL
);
