CREATE TABLE IF NOT EXISTS [Log] (Command TEXT, Params TEXT, IsStoredProcedure TEXT, AddTime TEXT);
