/*
 * Inserts, reads and deletes software usage records through stored procedures. Each call uses a
 * new connection from WebDBConnection, which is closed in finally and disposed by its using block.
 * AddSoftwareUsage writes a whole list on one connection. GetUsage maps one row back into a
 * SoftwareUsage, or returns null when the ID is unknown, and DeleteUsage removes a record by ID.
 */
using Melmevo.WebData.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace Melmevo.WebData.DataAccess
{
    public class SoftwareUsageDA
    {
        /// <summary>
        /// Each item gets its own command and insert, with no transaction around the loop. A
        /// failure part way through leaves the earlier rows in place, and the exception propagates
        /// after the connection closes. An empty list opens and closes the connection and inserts
        /// nothing.
        /// </summary>
        public void AddSoftwareUsage(List<SoftwareUsage> usages)
        {
            using (var connection = new WebDBConnection().Connection)
            {
                connection.Open();

                try
                {
                    foreach (var usage in usages)
                    {
                        var command = new SqlCommand
                        {
                            Connection = connection,
                            CommandType = System.Data.CommandType.StoredProcedure,
                            CommandText = "spSoftwareUsage_Insert"
                        };

                        command.Parameters.AddWithValue("@ID", usage.ID);
                        command.Parameters.AddWithValue("@SoftwareCode", usage.SoftwareCode);
                        command.Parameters.AddWithValue("@ComponentCode", usage.ComponentCode);
                        command.Parameters.AddWithValue("@Count", usage.Count);
                        command.Parameters.AddWithValue("@IPAddress", usage.IPAddress);
                        command.Parameters.AddWithValue("@Country", usage.Country);
                        command.Parameters.AddWithValue("@City", usage.City);
                        command.Parameters.AddWithValue("@Region", usage.Region);
                        command.Parameters.AddWithValue("@Latitude", usage.Latitude);
                        command.Parameters.AddWithValue("@Longitude", usage.Longitude);
                        // CreatedBy is fixed to "Software Usage"; SoftwareRegistrationDA passes
                        // "Software Registration" in the same parameter.
                        command.Parameters.AddWithValue("@CreatedBy", "Software Usage");
                        command.Parameters.AddWithValue("@VersionNumber", usage.VersionNumber);
                        command.Parameters.AddWithValue("@OS", usage.OS);
                        command.Parameters.AddWithValue("@Language", usage.Language);
                        command.Parameters.AddWithValue("@Mode", usage.Mode);
                        command.Parameters.AddWithValue("@UnitType", usage.UnitType);
                        command.Parameters.AddWithValue("@SessionCount", usage.SessionCount);

                        // The row count is discarded, so an insert that affects no rows is not
                        // reported.
                        command.ExecuteNonQuery();
                    }
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        public SoftwareUsage GetUsage(Guid id)
        {
            using (var connection = new WebDBConnection().Connection)
            {
                connection.Open();

                try
                {
                    var command = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = System.Data.CommandType.StoredProcedure,
                        CommandText = "spSoftwareUsage_Get"
                    };

                    // AddWithValue infers a uniqueidentifier parameter from the Guid.
                    command.Parameters.AddWithValue("@ID", id);

                    var reader = command.ExecuteReader();

                    // The KeyNotFoundException is caught just below, so a missing ID returns null.
                    // Read and conversion errors propagate to the caller.
                    if (!reader.Read())
                        throw new KeyNotFoundException("Reg id not found");

                    // Only the columns read below are set. Latitude, Longitude, VersionNumber and
                    // OS, all sent by AddSoftwareUsage, keep their defaults, so a round trip does
                    // not return every value written.
                    var usage = new SoftwareUsage();

                    // GetGuid throws on a NULL ID; the text columns use SafeGetString, which gives
                    // an empty string for NULL.
                    usage.ID = reader.GetGuid(reader.GetOrdinal("ID"));
                    usage.IPAddress = reader.SafeGetString(reader.GetOrdinal("IPAddress"));
                    usage.PostCode = reader.SafeGetString(reader.GetOrdinal("PostCode"));
                    usage.Region = reader.SafeGetString(reader.GetOrdinal("Region"));
                    usage.SoftwareCode = reader.SafeGetString(reader.GetOrdinal("SoftwareCode"));
                    usage.ComponentCode = reader.SafeGetString(reader.GetOrdinal("ComponentCode"));
                    usage.City = reader.SafeGetString(reader.GetOrdinal("City"));
                    usage.Country = reader.SafeGetString(reader.GetOrdinal("Country"));
                    // Count and SessionCount are read with GetInt32. A NULL in either throws.
                    usage.Count = reader.GetInt32(reader.GetOrdinal("Count"));
                    usage.Language = reader.SafeGetString(reader.GetOrdinal("Language"));
                    usage.Mode = reader.SafeGetString(reader.GetOrdinal("Mode"));
                    usage.UnitType = reader.SafeGetString(reader.GetOrdinal("UnitType"));
                    usage.SessionCount = reader.GetInt32(reader.GetOrdinal("SessionCount"));
                    reader.Close();

                    // Returning inside try still runs finally, so the connection closes before the
                    // caller gets the object.
                    return usage;
                }
                catch (KeyNotFoundException)
                {
                    return null;
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Deletes by ID and discards the row count, so an unknown ID is not reported; errors after
        /// Open propagate once the connection is closed.
        /// </summary>
        public void DeleteUsage(Guid id)
        {
            using (var connection = new WebDBConnection().Connection)
            {
                connection.Open();

                try
                {
                    var command = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = System.Data.CommandType.StoredProcedure,
                        CommandText = "spSoftwareUsage_Delete"
                    };

                    command.Parameters.AddWithValue("@ID", id);

                    command.ExecuteNonQuery();
                }
                finally
                {
                    connection.Close();
                }
            }
        }
    }
}
