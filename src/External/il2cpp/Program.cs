/*
 * Command-line entry point that turns the given assemblies into C++ source in a directory and can
 * then compile that output with a chosen builder. Main resets both option classes, parses the
 * arguments into them and settles the output directory. It then times the conversion into Stats
 * and hands the directory to the builder that BuilderFor resolved from its name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using NiceIO;
using Unity.IL2CPP;
using Unity.IL2CPP.Building;
using Unity.Options;
using Unity.TinyProfiling;

namespace il2cpp
{
	public class Program
	{
		[ProgramOptions]
		public static class IL2CPPOptions
		{
			public static string[] Assembly;
			public static string Generatedcppdir;
			public static string Builder;
			public static string Out;
			public static bool ProfilerReport;

			public static void SetToDefaults()
			{
				Out = null;
				Builder = "native";
				Generatedcppdir = null;
				Assembly = null;
			}
		}

		public static int Main(string[] args)
		{
			// Defaults are reset before parsing so that values given in args overwrite them.
			CodeGenOptions.SetToDefaults();
			IL2CPPOptions.SetToDefaults();
			OptionsParser.Prepare(args, typeof(Program).Assembly);

			// Without a directory option a fresh temp directory is used, and a relative path is
			// then anchored at the current directory.
			NPath generatedCppDir = IL2CPPOptions.Generatedcppdir == null ? NPath.CreateTempDirectory("il2cpp_generatedcpp") : new NPath(IL2CPPOptions.Generatedcppdir);
			if (generatedCppDir.IsRelative)
				generatedCppDir = NPath.CurrentDirectory.Combine(generatedCppDir);

			if (IL2CPPOptions.ProfilerReport)
				TinyProfiler.ConfigureOutput(generatedCppDir.Combine("profile.svg"), "IL2CPP " + IL2CPPOptions.Assembly.First());

			// The builder is resolved before conversion, so an unknown builder name throws before
			// any conversion work is done.
			IL2CPPOutputBuilder builder = BuilderFor(IL2CPPOptions.Builder);

			Stopwatch watch = new Stopwatch();
			watch.Start();
			using (TinyProfiler.Section("ConvertAssemblies", string.Empty))
			{
				AssemblyConverter.ConvertAssemblies(IL2CPPOptions.Assembly, generatedCppDir);
			}
			watch.Stop();
			Stats.ConversionMilliseconds = watch.ElapsedMilliseconds;
			if (CodeGenOptions.EnableStats)
				Stats.WriteStats(Console.Out);

			if (builder != null)
			{
				using (TinyProfiler.Section("Build", string.Empty))
				{
					builder.Build(IL2CPPOptions.Out, generatedCppDir);
				}
			}
			return 0;
		}

		static IL2CPPOutputBuilder BuilderFor(string builderName)
		{
			if (builderName == "native")
				return IL2CPPOutputBuilder.ForCurrentPlatform();

			if (builderName == "none")
				return null;

			// A name such as "Foo" is looked up, ignoring case, as the type
			// "FooIL2CPPOutputBuilder" in the builder base type's assembly.
			var typeName = builderName + "IL2CPPOutputBuilder";

			var type = typeof(IL2CPPOutputBuilder).Assembly.GetType(typeName, false, true);
			if (type == null)
				throw new ArgumentException("Cannot find buildertype: " + typeName);

			var builder = Activator.CreateInstance(type) as IL2CPPOutputBuilder;
			if (builder == null)
				throw new ArgumentException("Builders need to derive from IL2CPPOutputBuilder");

			return builder;
		}
	}
}
