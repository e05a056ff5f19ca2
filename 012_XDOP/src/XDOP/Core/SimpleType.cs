/*
 * Names the simple data types a description's dataType text maps to, from signed and unsigned
 * integers through text, dates, binary, URI and UUID.
 */
namespace XDOP.Core
{
    public enum SimpleType
    {
        dt_ui1,
        dt_ui2,
        dt_ui4,
        dt_ui8,
        dt_i1,
        dt_i2,
        dt_i4,
        dt_i8,
        dt_int,
        dt_r4,
        dt_r8,
        dt_float,
        dt_char,
        dt_string,
        dt_date,
        dt_dateTime,
        dt_time,
        dt_boolean,
        dt_binhex,
        dt_binbase64,
        dt_uri,
        dt_uuid
    }
}
