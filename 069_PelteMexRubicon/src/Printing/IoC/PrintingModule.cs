/*
 * Autofac module that wires the printing services. Once the container is built, it hands
 * MessageWindowPrinterFactory a delegate that resolves the message window printer from that
 * container.
 */
using Autofac;

namespace PelteMex.Rubicon.Printing.IoC
{
    public class PrintingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<PagePrintManager>()
                .AsSelf();

            builder.RegisterType<PrintDialogScriptAtomPrinter>()
                .As<PelteMex.AppManager.IScriptAtomPrinter>();

            builder.RegisterType<PelteMex.Rubicon.Printing.MessageWindowPrinter>()
                .As<global::AtlasCore.Refactor.AppManager.IMessageWindowPrinter>();

            builder.RegisterType<AtomPrintDataGenerator>()
                .As<AtomPrintDataGenerator>();

            
            // Acts as a fallback: it is added only when IAtomPrintService has not already been
            // registered.
            builder.RegisterType<NullAtomPrintService>().As<IAtomPrintService>().IfNotRegistered(typeof(IAtomPrintService));

            // Runs after the build, because resolving needs the finished container; each factory
            // call calls Resolve again.
            builder.RegisterBuildCallback(container =>
            {
                global::AtlasCore.Refactor.AppManager.MessageWindowPrinterFactory.Register(() => container.Resolve<global::AtlasCore.Refactor.AppManager.IMessageWindowPrinter>());
            });
        }
    }
}
