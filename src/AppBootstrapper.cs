/*
 * Routes Caliburn.Micro's service lookups through a MEF container. Configure builds one catalog
 * over every assembly in AssemblySource.Instance, creates the container, and registers a window
 * manager, an event aggregator, the container and the catalog as exports. GetInstance,
 * GetAllInstances and BuildUp all read that container field, so Configure must have run before any
 * of them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Linq;
using Caliburn.Micro;

namespace brataVia
{
  public class AppBootstrapper : Bootstrapper<IShell>
  {
    private CompositionContainer container;

    protected override void Configure()
    {
      var catalog = new AggregateCatalog(AssemblySource.Instance.Select(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>());

      container = new CompositionContainer(catalog);

      var batch = new CompositionBatch();

      batch.AddExportedValue<IWindowManager>(new WindowManager());
      batch.AddExportedValue<IEventAggregator>(new EventAggregator());
      batch.AddExportedValue(container);
      batch.AddExportedValue(catalog);

      container.Compose(batch);
    }

    protected override object GetInstance(Type serviceType, string key)
    {
      // A null or empty key falls back to the type's MEF contract name.
      var contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(serviceType) : key;
      var exports = container.GetExportedValues<object>(contract);

      // With several matches the first is returned; with none, the exception names the contract.
      if (exports.Count() > 0)
        return exports.First();

      throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
    }

    protected override IEnumerable<object> GetAllInstances(Type serviceType)
    {
      return container.GetExportedValues<object>(AttributedModelServices.GetContractName(serviceType));
    }

    protected override void BuildUp(object instance)
    {
      container.SatisfyImportsOnce(instance);
    }
  }
}
