// The same StringTemplate under the ALNOMEX name that some callers write (ALNOMEX.StringTemplate.QuickObject).
namespace ALNOMEX
{
	public class StringTemplate : global::StringTemplate
	{
		public StringTemplate(string template) : base(template)
		{
		}
	}
}
