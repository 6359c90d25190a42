/*
 * Assembly-internal helpers for the manifest's SQLite commands. They register typed parameters
 * before Prepare, and their scalar reads fall back to a default when a query yields no row or
 * NULL. An execute wrapper resets a command after a SQLite error so that it can be reused. Callers
 * set parameter values by name after adding them.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Runtime.InteropServices;

namespace WDManifest
{
    static class SQLiteCommandExtensions
    {
        static public void AddStringParam(this SQLiteCommand command, string paramName, Int32 length = 255)
        {
            // Strings get a declared size of 255 unless a length is passed.
            command.Parameters.Add(new SQLiteParameter(paramName, DbType.String, length));

        }

        static public void AddInt64Param(this SQLiteCommand command, string paramName)
        {
            command.Parameters.Add(new SQLiteParameter(paramName, DbType.Int64, Marshal.SizeOf(typeof(Int64))));
        }

        static public void AddInt32Param(this SQLiteCommand command, string paramName)
        {
            command.Parameters.Add(new SQLiteParameter(paramName, DbType.Int32, Marshal.SizeOf(typeof(Int32))));
        }

        static public void AddBoolParam(this SQLiteCommand command, string paramName)
        {
            // Marshal.SizeOf reports 4 for Boolean, its marshalled size, not 1.
            command.Parameters.Add(new SQLiteParameter(paramName, DbType.Boolean, Marshal.SizeOf(typeof(Boolean))));
        }

        static public Int64 GetInt64(this SQLiteCommand command, Int64 retDefault = -1)
        {
            Int64 result = retDefault;
            Object value = command.ExecuteScalar();
            // No row makes ExecuteScalar return null, and a NULL column gives DBNull; both keep
            // the default, so a missing lookup yields -1 unless the caller passes another value.
            if (value != null && typeof(DBNull) != value.GetType())
            {
                result = Convert.ToInt64(value);
            }
            return result;
        }

        static public Int32 GetInt32(this SQLiteCommand command, Int32 retDefault = -1)
        {
            int result = retDefault;
            Object value = command.ExecuteScalar();
            if (value != null && typeof(DBNull) != value.GetType())
            {
                // Convert.ToInt32 throws OverflowException for stored values outside Int32, for
                // example 3000000000.
                result = Convert.ToInt32(value);
            }
            return result;
        }

        static public String GetString(this SQLiteCommand command)
        {
            // Returns an empty string, not null, when there is no row or the value is NULL.
            String ret = String.Empty;
            Object value = command.ExecuteScalar();
            if (value != null && typeof(DBNull) != value.GetType())
            {
                ret = Convert.ToString(value);
            }
            return ret;
        }

        /// <summary>
        /// Runs a prepared command. A statement that SQLite refuses (a constraint) is left
        /// unfinished and would refuse every later run as API misuse, so the command's statements
        /// are then prepared anew before the error goes on.
        /// </summary>
        static public Int32 ExecutePrepared(this SQLiteCommand command)
        {
            try
            {
                return command.ExecuteNonQuery();
            }
            catch (SQLiteException)
            {
                String text = command.CommandText;
                // The empty text in between ensures the text really changes, so the command drops
                // its compiled statements before the original text is restored.
                command.CommandText = String.Empty;
                command.CommandText = text;
                // A bare throw rethrows the original exception with its stack trace intact.
                throw;
            }
        }
    }
}
