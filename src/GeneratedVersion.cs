// The build's version constants: the app version, its build number, and the content version it supports (saves and bundles with a higher one need an update).
using System;

public static class GeneratedVersion
{
	public static readonly Version VERSION = new Version(1, 0, 0);
	public const int APP_BUILD_VERSION = 100;
	public const int APP_CONTENT_VERSION_DEFAULT = 1;
}
