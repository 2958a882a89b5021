/*
 * D.Log takes a message and does nothing with it, so calls to it only cost building their
 * argument.
 */
namespace OBTEDOR
{
	public struct D
	{
		public static void Log(string something)
		{
		}
	}
}
