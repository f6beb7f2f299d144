-- Stand-in for the Oracle server, with stubs/OracleSql.cs: PostgreSQL functions under the names of the
-- Oracle functions that the plug-in's SQL calls. Loaded before db/schema.sql.
CREATE FUNCTION wm_concat_step(text, anyelement) RETURNS text AS $$
    SELECT CASE WHEN $2 IS NULL THEN $1 WHEN $1 IS NULL THEN $2::text ELSE $1 || ',' || $2::text END
$$ LANGUAGE sql IMMUTABLE;
CREATE AGGREGATE wm_concat(anyelement) (SFUNC = wm_concat_step, STYPE = text);

CREATE FUNCTION nvl(anycompatible, anycompatible) RETURNS anycompatible AS $$
    SELECT COALESCE($1, $2)
$$ LANGUAGE sql IMMUTABLE;

-- Oracle holds an empty string as NULL.
CREATE FUNCTION to_number(text) RETURNS numeric AS $$
    SELECT NULLIF($1, '')::numeric
$$ LANGUAGE sql IMMUTABLE;

-- Without a replacement Oracle removes every match.
CREATE FUNCTION regexp_replace(text, text) RETURNS text AS $$
    SELECT regexp_replace($1, $2, '', 'g')
$$ LANGUAGE sql IMMUTABLE;

-- Oracle's date less a number of days (SYSDATE - 1/86400).
CREATE FUNCTION date_minus_days(timestamp, numeric) RETURNS timestamp AS $$
    SELECT $1 - $2 * INTERVAL '1 day'
$$ LANGUAGE sql IMMUTABLE;
CREATE OPERATOR - (LEFTARG = timestamp, RIGHTARG = numeric, FUNCTION = date_minus_days);
