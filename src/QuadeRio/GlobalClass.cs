namespace ICSWIZARD
{
	/// <summary>
	/// The program's texts are kept hidden; here each id stands in for its own text.
	/// </summary>
	public class GlobalClass
	{
		public static string LOADSTRING(int id)
		{
			return id.ToString();
		}
	}
}
