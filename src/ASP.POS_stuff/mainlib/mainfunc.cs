/*
 * Looks up single values in the database that the "POS" connection string names: whether a user
 * has a menu, which store a user belongs to, and a store's name from its number or its number from
 * its name. Each query goes through GetValue. GetValue opens its own connection for each call and
 * binds the arguments by position. A missing row or a database null comes back as an empty string.
 */
using System;
using System.Configuration;
using System.Data.Common;

namespace mainlib
{
    // The back office's shared look-ups, read from the database that web.config names.
    public class mainfunc
    {
        public string ISDBNULLT(object value)
        {
            // ExecuteScalar gives null when no row matches, and DBNull when the column is null.
            // Both become an empty string, so callers can't tell the two apart.
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        public int CheckUserMenu(string userId, string menuId)
        {
            // The count is read back from its string form. It is 0 when the user lacks the menu
            // and can be above 1 if the pair is stored more than once.
            return Convert.ToInt32(GetValue("select count(*) from dbo.SYS_USERMENU where USER_ID = @p0 and MENU_ID = @p1", userId, menuId));
        }

        public string GetUserNO_STORE(string userId)
        {
            return GetUserStore(userId, "<>");
        }

        public string GetUserNO_STORE_HQ(string userId)
        {
            return GetUserStore(userId, "=");
        }

        public dblib.cPOS_NM_STORE GetPOS_NM_STORE(dblib.cPOS_NM_STORE store)
        {
            // Fills in and returns the same object it was given. An unknown NO_STORE leaves
            // NM_STORE as an empty string.
            store.NM_STORE = GetValue("select NM_STORE from dbo.POS_storedat where NO_STORE = @p0", store.NO_STORE);
            return store;
        }

        public dblib.cPOS_NM_STORE GetPOS_NO_STORE(dblib.cPOS_NM_STORE store)
        {
            // Fills in and returns the same object. An unknown name leaves NO_STORE as an empty
            // string.
            store.NO_STORE = GetValue("select NO_STORE from dbo.POS_storedat where NM_STORE = @p0", store.NM_STORE);
            return store;
        }

        // The user's store when its type compares so with head office's ('1').
        private string GetUserStore(string userId, string comparison)
        {
            // The comparison is written into the SQL text, not bound as a parameter. The callers
            // above pass only "<>" or "=". A user whose store fails the test gets an empty string.
            return GetValue("select u.NO_STORE from dbo.SYS_USERDAT u join dbo.POS_storedat s on s.NO_STORE = u.NO_STORE where u.USER_ID = @p0 and s.TYPE_STORE " + comparison + " '1'", userId);
        }

        private string GetValue(string sql, params string[] values)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["POS"];
            using (DbConnection connection = DbProviderFactories.GetFactory(settings.ProviderName).CreateConnection())
            {
                connection.ConnectionString = settings.ConnectionString;
                connection.Open();
                DbCommand command = connection.CreateCommand();
                command.CommandText = sql;
                // Parameters are named p0, p1 and so on by position, to match the @p0 and @p1
                // placeholders in each query. A null argument is sent as DBNull.
                for (int i = 0; i < values.Length; i++)
                {
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "p" + i;
                    parameter.Value = (object)values[i] ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                return ISDBNULLT(command.ExecuteScalar());
            }
        }
    }
}
