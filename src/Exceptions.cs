/*
 * Declares seven exception types that add no members to Exception, so callers can tell failures
 * apart only by their type.
 */
using System;

namespace nuitrack
{
	public class TerminateException : Exception { }

	public class BadConfigValueException : Exception { }

	public class ConfigNotFoundException : Exception { }

	public class ModuleNotFoundException : Exception { }

	public class LicenseNotAcquiredException : Exception { }

	public class ModuleNotInitializedException : Exception { }

	public class ModuleNotStartedException : Exception { }
}
