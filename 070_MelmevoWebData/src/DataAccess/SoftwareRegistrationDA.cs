/*
 * Stores, activates, checks, reads and deletes software registrations, and fills in missing
 * location data for IP addresses, each method through its own stored procedure. Every method takes
 * a fresh connection from WebDBConnection, opens it outside its try block and closes it in
 * finally, and the using block also disposes it. Read methods turn NULL text columns into empty
 * strings through SafeGetString. Errors from Open always reach the caller. After Open, the two
 * location methods swallow errors, GetRegistration turns a missing ID into null, and the other
 * methods let errors propagate.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Melmevo.WebData.Models;

namespace Melmevo.WebData.DataAccess
{
    public class SoftwareRegistrationDA
    {
        /// <summary>
        /// Sends thirteen values from the registration, but not PostCode, plus CreatedBy set to the
        /// fixed text "Software Registration"; SoftwareUsageDA passes "Software Usage" in the same
        /// parameter.
        /// </summary>
        public void AddRegistration(SoftwareRegistration registration)
        {
            using (var connection = new WebDBConnection().Connection)
            {
                // Open sits outside the try block, so a failed Open skips the finally block; the
                // using block still disposes the connection.
                connection.Open();

                try
                {
                    var command = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = System.Data.CommandType.StoredProcedure,
                        CommandText = "spSoftwareRegistrations_Add"
                    };

                    command.Parameters.AddWithValue("@ID", registration.ID);
                    command.Parameters.AddWithValue("@SoftwareCode", registration.SoftwareCode);
                    command.Parameters.AddWithValue("@FullName", registration.FullName);
                    command.Parameters.AddWithValue("@EmailAddress", registration.EmailAddress);
                    command.Parameters.AddWithValue("@CompanyName", registration.CompanyName);
                    command.Parameters.AddWithValue("@Department", registration.Department);
                    command.Parameters.AddWithValue("@Key", registration.Key);
                    command.Parameters.AddWithValue("@IPAddress", registration.IPAddress);
                    command.Parameters.AddWithValue("@Country", registration.Country);
                    command.Parameters.AddWithValue("@City", registration.City);
                    command.Parameters.AddWithValue("@Region", registration.Region);
                    command.Parameters.AddWithValue("@Latitude", registration.Latitude);
                    command.Parameters.AddWithValue("@Longitude", registration.Longitude);
                    command.Parameters.AddWithValue("@CreatedBy", "Software Registration");

                    // An error raised by the procedure propagates after the finally block closes
                    // the connection.
                    command.ExecuteNonQuery();
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Runs the activate procedure for the ID and discards the row count, so the method does
        /// not report whether the ID existed.
        /// </summary>
        public void ConfirmRegistration(Guid id)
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
                        CommandText = "spSoftwareRegistrations_Activate"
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

        /// <summary>
        /// Uses the same procedure as GetRegistration but reads only ActivationDate from the first
        /// row.
        /// </summary>
        public bool CheckRegistration(Guid id)
        {
            bool confirmed = false;
            using (var connection = new WebDBConnection().Connection)
            {
                connection.Open();

                try
                {
                    var command = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = System.Data.CommandType.StoredProcedure,
                        CommandText = "spSoftwareRegistrations_Get"
                    };

                    command.Parameters.AddWithValue("@ID", id);

                    var reader = command.ExecuteReader();
                    // The && short-circuits: an unknown ID gives false without GetOrdinal running,
                    // and a found row gives true only when ActivationDate is not NULL.
                    confirmed = reader.Read() && !reader.IsDBNull(reader.GetOrdinal("ActivationDate"));
                    reader.Close();
                }
                finally
                {
                    connection.Close();
                }
            }

            return confirmed;
        }

        public SoftwareRegistration GetRegistration(Guid id)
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
                        CommandText = "spSoftwareRegistrations_Get"
                    };

                    command.Parameters.AddWithValue("@ID", id);

                    var reader = command.ExecuteReader();

                    // The KeyNotFoundException is caught below, so an unknown ID returns null.
                    // Database and mapping errors propagate to the caller.
                    if (!reader.Read())
                        throw new KeyNotFoundException("Reg id not found");

                    // Only the columns read below are set; Latitude, Longitude and the activation
                    // date keep their defaults, so the returned object does not show whether the
                    // registration is confirmed.
                    var reg = new SoftwareRegistration();
                    // GetGuid throws on a NULL ID, while the text columns below turn NULL into an
                    // empty string.
                    reg.ID = reader.GetGuid(reader.GetOrdinal("ID"));
                    reg.FullName = reader.SafeGetString(reader.GetOrdinal("FullName"));
                    reg.IPAddress = reader.SafeGetString(reader.GetOrdinal("IPAddress"));
                    reg.Key = reader.SafeGetString(reader.GetOrdinal("Key"));
                    reg.PostCode = reader.SafeGetString(reader.GetOrdinal("PostCode"));
                    reg.Region = reader.SafeGetString(reader.GetOrdinal("Region"));
                    reg.SoftwareCode = reader.SafeGetString(reader.GetOrdinal("SoftwareCode"));
                    reg.EmailAddress = reader.SafeGetString(reader.GetOrdinal("EmailAddress"));
                    reg.City = reader.SafeGetString(reader.GetOrdinal("City"));
                    reg.Country = reader.SafeGetString(reader.GetOrdinal("Country"));
                    reg.CompanyName = reader.SafeGetString(reader.GetOrdinal("CompanyName"));
                    reg.Department = reader.SafeGetString(reader.GetOrdinal("Department"));
                    reader.Close();

                    return reg;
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
        /// Sends location values for one IP address to spSetLocationForIPAddressesWhereMissing.
        /// Null arguments are sent as DBNull, PostCode is always sent as NULL, and lat and lng are
        /// sent as the strings given.
        /// </summary>
        public void PopulateIpAddressWhereMissing(string ip, string country, string region, string lat, string lng, string city)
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
                        CommandText = "spSetLocationForIPAddressesWhereMissing"
                    };

                    // Unlike the values below, ip has no null substitute.
                    command.Parameters.AddWithValue("@IPAddress", ip);
                    command.Parameters.AddWithValue("@Country", country ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@City", city ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@Region", region ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@Latitude", lat ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@Longitude", lng ?? (object)DBNull.Value);
                    command.Parameters.AddWithValue("@PostCode", (object)DBNull.Value);
                    command.ExecuteNonQuery();
                }
                catch 
                {
                    // Any error from building or running the command is swallowed and the method
                    // simply returns; only a failed Open reaches the caller.
                    return;
                }
                finally
                {
                    connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns the non-NULL first-column values that the procedure yields. The list is empty
        /// when the procedure yields no rows, and the method returns null when running or reading
        /// throws after Open.
        /// </summary>
        public List<string> GetIpAddressesWithoutLocation()
        {
            var ips = new List<string>();
            using (var connection = new WebDBConnection().Connection)
            {
                connection.Open();

                try
                {
                    var command = new SqlCommand
                    {
                        Connection = connection,
                        CommandType = System.Data.CommandType.StoredProcedure,
                        CommandText = "spIPAddressesMissingCountry"
                    };

                    var reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                        {
                            // GetString throws if the column is not text, and the catch below
                            // turns that into a null result.
                            ips.Add(reader.GetString(0));
                        }
                    }
                        
                    reader.Close();

                    // Returning from inside try still runs finally, so the connection is closed
                    // before the list reaches the caller.
                    return ips;
                }
                catch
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
        /// Deletes by ID and discards the row count, so an unknown ID is not reported.
        /// </summary>
        public void DeleteRegistration(Guid id)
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
                        CommandText = "spSoftwareRegistrations_Delete"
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
