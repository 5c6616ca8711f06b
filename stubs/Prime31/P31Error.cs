// Stand-in for the plug-ins' shared error type (Prime31.P31Error); P31RestKit is only declared, as the scripts
// import it and use nothing from it.
namespace Prime31
{
	public class P31Error
	{
		public string message;
		public override string ToString() { return message; }
	}
}

namespace P31RestKit
{
}
