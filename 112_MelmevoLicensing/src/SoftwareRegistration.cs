/*
 * Keeps per-machine registration records for a software code in one file under the common
 * application data folder, and registers and checks them with an online service. Each public
 * method reads the whole file and finds the record for this software code and
 * Environment.MachineName, or for a registration ID. It then changes that record and writes the
 * whole list back. Each record is one line, encrypted and decrypted through
 * LicenseManager.MyLicenseManager. Online failures are logged through LicensingLog and returned as
 * Guid.Empty or false instead of being thrown.
 */
using Newtonsoft.Json;
using Melmevo.WebData.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melmevo.Licensing
{
	public class SoftwareRegistration
	{


		internal const string MELMEVOFOLDER = "Melmevo";
		private const string MELMEVOREGISTRATIONFILE = "Melmevo.regis";

		internal const string WebAPIUrl = "https://registration-service.example/";

		
		


		private string softwareCode;

		public SoftwareRegistration(string SoftwareCode)
		{
			softwareCode = SoftwareCode;
		}



		/// <summary>
		/// Returns null when this machine has no record. A record that has a registration ID but is
		/// not activated is checked online, and the file is rewritten whether or not that check
		/// succeeds.
		/// </summary>
		public SoftwareRegistrationDetails GetSoftwareRegistrationDetail()
		{
			var details = GetRegistrationDetails();
			var detail = details.FirstOrDefault(c => c.SoftwareCode == softwareCode && c.MachineName == Environment.MachineName);

			if (detail != null)
			{


				if (!Guid.Empty.Equals(detail.RegistrationID))
				{
					if (!detail.IsActivated)
					{
						if (CheckIsRegistrationActiveOnlineAsync(detail.RegistrationID).Result)
						{
							detail.IsActivated = true;
							detail.AttemptsWithoutRegistration = 0;

						}
						WriteRegistrationDetails(details);
					}
				}

			}

			return detail;
		}

		/// <summary>
		/// Matches by registration ID alone. A write keeps only this machine's records, so after
		/// any write the file holds no records for other machines. Returns true only for a record
		/// that is activated, either already or through the online check made here.
		/// </summary>
		public bool CheckIsRegistrationActive(Guid registrationID)
		{

			var details = GetRegistrationDetails();
			var detail = details.FirstOrDefault(c => c.RegistrationID == registrationID);

			if (detail != null)
			{
				if (!detail.IsActivated)
				{
					if (CheckIsRegistrationActiveOnlineAsync(detail.RegistrationID).Result)
					{
						detail.IsActivated = true;
						detail.AttemptsWithoutRegistration = 0;

					}
					WriteRegistrationDetails(details);
				}

			}

			return (detail != null && detail.IsActivated);


		}


		/// <summary>
		/// Activates without contacting the service; an unknown ID or an already activated record
		/// leaves the file untouched.
		/// </summary>
		internal void MarkRegistrationAsActiveInOfflineMode(Guid registrationID)
		{
			var details = GetRegistrationDetails();
			var detail = details.FirstOrDefault(c => c.RegistrationID == registrationID);

			if (detail != null)
			{
				if (!detail.IsActivated)
				{
					detail.IsActivated = true;
					detail.AttemptsWithoutRegistration = 0;
					WriteRegistrationDetails(details);
				}

			}


		}




		/// <summary>
		/// A new record starts at 1 and an existing one goes up by 1, so three calls on a machine
		/// with no record leave a count of 3.
		/// </summary>
		public void AttemptedWithoutRegistrationAndActivation()
		{
			var details = GetRegistrationDetails();
			var detail = details.FirstOrDefault(c => c.SoftwareCode == softwareCode && c.MachineName == Environment.MachineName);
			if (detail == null)
			{
				details.Add(new SoftwareRegistrationDetails() { SoftwareCode = softwareCode, MachineName = Environment.MachineName, AttemptsWithoutRegistration = 1 });
			}
			else
			{
				detail.AttemptsWithoutRegistration += 1;
			}

			WriteRegistrationDetails(details);
		}

		/// <summary>
		/// Posts the user's details as JSON, sending the machine name as Key, and reads the new
		/// registration ID from the response body after removing the quotes of the JSON string. Any
		/// failure, including a body that is not a GUID, is logged and gives Guid.Empty.
		/// </summary>
		private async Task<Guid> RegisterOnline(string machineName, string userName, string email, string companyName, string departmentName)
		{
			try
			{
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(WebAPIUrl + "api/registration");
				httpWebRequest.ContentType = "application/json";
				httpWebRequest.Method = "POST";


				var payload = JsonConvert.SerializeObject(new WebData.Models.SoftwareRegistration()
				{
					FullName = userName,
					EmailAddress = email,
					CompanyName = companyName,
					Department = departmentName,
					SoftwareCode = softwareCode,
					Key = machineName
				});

				using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
				{
					streamWriter.Write(payload);
				}



				var response = await httpWebRequest.GetResponseAsync();
				var result = string.Empty;
				var responseStream = response.GetResponseStream();
				if (responseStream != null)
				{
					using (var streamReader = new StreamReader(responseStream))
					{
						result = streamReader.ReadToEnd();
					}


				}

				return new Guid(result.Replace("\"", ""));

			}
			catch (Exception ex)
			{
				LicensingLog.Report(ex, "RegisterOnline");
				return Guid.Empty;
			}


		}

		/// <summary>
		/// The body must read as true or false. Anything else makes Convert.ToBoolean throw, and
		/// every failure is reported as false.
		/// </summary>
		private async Task<bool> CheckIsRegistrationActiveOnlineAsync(Guid registrationID)
		{
			try
			{
				using (var httpClient = new HttpClient())
				{
					httpClient.BaseAddress = new Uri(WebAPIUrl);
					var content = await httpClient.GetAsync("/api/Registration/" + registrationID.ToString()).Result.Content.ReadAsStringAsync();
					return Convert.ToBoolean(content);
				}
			}
			catch (Exception ex)
			{
				LicensingLog.Report(ex, "CheckIsRegistrationActiveOnlineAsync");
				return false;
			}

		}

		/// <summary>
		/// A failed online call normally comes back from RegisterOnline as Guid.Empty rather than
		/// as an exception, and that ID is stored like any other. GetSoftwareRegistrationDetail
		/// then skips the online check for it.
		/// </summary>
		public async Task<Guid> RegisterSoftware(string Name, string Email, string CompanyName, string DepartmentName)
		{
			var machineName = Environment.MachineName;
			var details = GetRegistrationDetails();
			var detail = details.FirstOrDefault(c => c.MachineName == machineName && c.SoftwareCode == softwareCode);


			Guid registrationID = Guid.Empty;

			try
			{
				registrationID = await RegisterOnline(machineName, Name, Email, CompanyName, DepartmentName);
			}
			catch (Exception ex)
			{
				LicensingLog.Report(ex, "RegisterSoftware");
				return Guid.Empty;
			}


			// An existing record keeps its activation flag and attempt count; only the ID and the
			// contact details are replaced.
			if (detail != null)
			{
				detail.RegistrationID = registrationID;
				detail.Name = Name;
				detail.Email = Email;
				detail.CompanyName = CompanyName;
				detail.Department = DepartmentName;
			}
			else
			{
				details.Add(new SoftwareRegistrationDetails()
				{
					SoftwareCode = softwareCode,
					MachineName = machineName,
					Name = Name,
					Email = Email,
					CompanyName = CompanyName,
					Department = DepartmentName,
					IsActivated = false,
					RegistrationID = registrationID,
					AttemptsWithoutRegistration = 0,

				});


			}

			WriteRegistrationDetails(details);

			return registrationID;
		}

		/// <summary>
		/// Records are separated by CRLF and blank lines are skipped; a missing file gives an empty
		/// list. Lines that cannot be read still appear in the list, marked Errored.
		/// </summary>
		private List<SoftwareRegistrationDetails> GetRegistrationDetails()
		{
			string path = System.IO.Path.Combine(
System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MELMEVOFOLDER), MELMEVOREGISTRATIONFILE);

			if (File.Exists(path))
			{
				var decryptedText = File.ReadAllText(path);
				List<SoftwareRegistrationDetails> returnList = new List<SoftwareRegistrationDetails>();
				var items = decryptedText.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (var item in items)
				{
					var details = new SoftwareRegistrationDetails();
					details.Populate(item);
					returnList.Add(details);
				}

				return returnList;
			}


			return new List<SoftwareRegistrationDetails>();

		}

		private void WriteRegistrationDetails(List<SoftwareRegistrationDetails> details)
		{
			string path = System.IO.Path.Combine(
System.IO.Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), MELMEVOFOLDER), MELMEVOREGISTRATIONFILE);
			// Only this machine's records that parsed cleanly are written, so other machines'
			// records and unreadable lines are dropped on every write. Records are joined by CRLF
			// without a trailing separator, which matches the split in GetRegistrationDetails.
			var detailsToWrite = details.Where(c => !c.Errored && c.MachineName == Environment.MachineName).ToList();
			var returnValue = string.Empty;
			for (int i = 0; i < detailsToWrite.Count; i++)
			{
				returnValue += detailsToWrite[i].EncryptedString;
				if (i != detailsToWrite.Count - 1)
				{
					returnValue += "\r\n";
				}
				
			}

			System.IO.File.WriteAllText(path, returnValue);
		}



		/// <summary>
		/// One record per software code and machine. EncryptedString and Populate are inverses over
		/// nine fields in a fixed order, joined by a fixed separator. Empty text fields are written
		/// as a marker because the split drops empty entries, and without the marker the later
		/// fields would shift position.
		/// </summary>
		public class SoftwareRegistrationDetails
		{

			private const string EmptyValue = "--empty**value--";
			public string SoftwareCode { get; set; }

			public string MachineName { get; set; }

			public string Name { get; set; }

			public string Email { get; set; }

			public string CompanyName { get; set; }

			public string Department { get; set; }

			public Guid RegistrationID { get; set; }

			public bool IsActivated { get; set; }

			public int AttemptsWithoutRegistration { get; set; }

			public bool Errored { get; set; }

			public string EncryptedString
			{
				get
				{
					// The field order here must match the indexes read in Populate. The Guid and
					// bool use their default string forms, which the Guid constructor and
					// Convert.ToBoolean parse back.
					var input = SoftwareCode + " §ªð " + MachineName + " §ªð " + (!string.IsNullOrEmpty(Name) ? Name : EmptyValue) + " §ªð " + (!string.IsNullOrEmpty(Email) ? Email : EmptyValue) + " §ªð "
						+ (!string.IsNullOrEmpty(CompanyName) ? CompanyName : EmptyValue) + " §ªð " + (!string.IsNullOrEmpty(Department) ? Department : EmptyValue) + " §ªð " + RegistrationID.ToString() + " §ªð " + IsActivated.ToString() + " §ªð " + AttemptsWithoutRegistration.ToString();

					var output = LicenseManager.MyLicenseManager.EncryptString(input);
					return output;
				}
			}



			/// <summary>
			/// Any decryption or parsing error, including a line with fewer than nine fields, keeps
			/// the fields already assigned and marks the record Errored instead of throwing.
			/// </summary>
			public void Populate(string encryptedString)
			{
				try
				{
					var decryptedText = LicenseManager.MyLicenseManager.DecryptString(encryptedString);
					var returnItems = decryptedText.Split(new string[] { " §ªð " }, StringSplitOptions.RemoveEmptyEntries);
					SoftwareCode = returnItems[0];
					MachineName = returnItems[1];
					Name = returnItems[2] == EmptyValue ? string.Empty : returnItems[2];
					Email = returnItems[3] == EmptyValue ? string.Empty : returnItems[3];
					CompanyName = returnItems[4] == EmptyValue ? string.Empty : returnItems[4];
					Department = returnItems[5] == EmptyValue ? string.Empty : returnItems[5];
					RegistrationID = new Guid(returnItems[6]);
					IsActivated = Convert.ToBoolean(returnItems[7]);
					AttemptsWithoutRegistration = Convert.ToInt32(returnItems[8]);



				}
				catch
				{
					Errored = true;
				}


			}
		}






	}
}
