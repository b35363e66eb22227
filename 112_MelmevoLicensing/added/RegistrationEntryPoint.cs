namespace Melmevo.Licensing
{
	/// <summary>
	/// The check a program makes at start: whether the software is registered and activated on
	/// this machine. Plug-ins that need the main software registered stay unavailable otherwise.
	/// </summary>
	public static class RegistrationEntryPoint
	{
		/// <summary>
		/// True when this machine holds an activated registration of <paramref name="softwareCode"/>;
		/// otherwise the start without registration is counted and false is returned.
		/// </summary>
		public static bool RegisterTheSoftware(string softwareCode)
		{
			var registration = new SoftwareRegistration(softwareCode);
			var detail = registration.GetSoftwareRegistrationDetail();
			if (detail != null && detail.IsActivated)
			{
				return true;
			}

			try
			{
				registration.AttemptedWithoutRegistrationAndActivation();
			}
			catch (System.IO.IOException)
			{
				// The count is kept where the installer made the shared folder; without it the
				// answer stays false all the same.
			}
			catch (System.UnauthorizedAccessException)
			{
			}

			return false;
		}
	}
}
