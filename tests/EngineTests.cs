using System;
using nuitrack;
using Xunit;

// The native stand-in keeps one global state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
	[Fact]
	public void EngineKeepsConfigAndUpdatesUntilReleased()
	{
		Nuitrack.Init();
		Nuitrack.SetConfigValue("Skeletonization.MaxUsers", "3");
		Nuitrack.SetConfigValue("Skeletonization.MaxUsers", "4");
		Assert.Equal("4", Nuitrack.GetConfigValue("Skeletonization.MaxUsers"));
		Assert.Throws<ModuleNotStartedException>(() => Nuitrack.Update());
		Nuitrack.Run();
		Nuitrack.Update();
		Nuitrack.Release();
		Assert.Throws<ModuleNotInitializedException>(() => Nuitrack.Update());
	}

	[Fact]
	public void UnknownConfigKeyThrows()
	{
		Nuitrack.Init();
		try
		{
			Assert.Throws<ConfigNotFoundException>(() => Nuitrack.GetConfigValue("No.Such.Key"));
		}
		finally
		{
			Nuitrack.Release();
		}
	}

	[Fact]
	public void CreateBeforeInitThrows()
	{
		Nuitrack.Init();
		Nuitrack.Release();
		Assert.Throws<ModuleNotInitializedException>(() => DepthSensor.Create());
		Assert.Throws<ModuleNotInitializedException>(() => SkeletonTracker.Create());
	}

	[Theory]
	[InlineData(NativeImporter.ExceptionType.EXCEPTION, typeof(Exception))]
	[InlineData(NativeImporter.ExceptionType.TERMINATE_EXCEPTION, typeof(TerminateException))]
	[InlineData(NativeImporter.ExceptionType.BAD_CONFIG_VALUE_EXCEPTION, typeof(BadConfigValueException))]
	[InlineData(NativeImporter.ExceptionType.CONFIG_NOT_FOUND_EXCEPTION, typeof(ConfigNotFoundException))]
	[InlineData(NativeImporter.ExceptionType.MODUDLE_NOT_FOUND_EXCEPTION, typeof(ModuleNotFoundException))]
	[InlineData(NativeImporter.ExceptionType.LICENSE_NOT_ACQUIRED_EXCEPTION, typeof(LicenseNotAcquiredException))]
	[InlineData(NativeImporter.ExceptionType.MODULE_NOT_INITIALIZED_EXCEPTION, typeof(ModuleNotInitializedException))]
	[InlineData(NativeImporter.ExceptionType.MODULE_NOT_STARTED_EXCEPTION, typeof(ModuleNotStartedException))]
	[InlineData((NativeImporter.ExceptionType)99, typeof(Exception))]
	internal void ErrorCodesBecomeTypedExceptions(NativeImporter.ExceptionType code, Type expected)
	{
		Assert.IsType(expected, Record.Exception(() => NativeImporter.throwException(code)));
	}
}
