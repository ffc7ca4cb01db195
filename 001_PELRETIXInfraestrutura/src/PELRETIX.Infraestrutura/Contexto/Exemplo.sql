CREATE TABLE IF NOT EXISTS "Exemplo" (
    "Id" serial PRIMARY KEY,
    "Nome" varchar(100)
);
