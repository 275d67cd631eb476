/*
 * Always reports a previous instance, hands out an AppleEventClient for it, and gives an empty
 * pipe name.
 */
namespace MailClient.Interop
{
	public class InterProcessThemeClient
	{
		public static IThemeEditorApplication ConnectToPreviousInstance() 	
		{		
			return new AppleEventClient();
		}

		public static bool PreviousInstanceExists() 
		{ 			
			return true;
		}

		public static string GetPipeName() => string.Empty;
	}
}
