/*
 * An Autofac module whose Load registers nothing with the container builder.
 */
using Autofac;

namespace PelteMex.Rubicon.Symbols.IoC
{
	public class SymbolsModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
		}
	}
}
