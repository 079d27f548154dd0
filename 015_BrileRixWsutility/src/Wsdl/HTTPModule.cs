using System;
using BrileRix.Modman;
using BrileRix.Wsutility;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Wsutility.Wsdl.Converters;

namespace BrileRix.Wsutility.Wsdl
{
	public class HTTPModule : ModmanModule
	{
		private static HTTPModule ModuleInstance;

		/// <summary>
		/// Creates and initializes the module once, unless the backplane has already set the
		/// instance.
		/// </summary>
		internal static void EnsureLoaded()
		{
			if (ModuleInstance == null)
			{
				ModuleInstance = new HTTPModule();
				ModuleInstance.Initialize();
			}
		}

		/// <summary>
		/// Registers the HTTP binding, address and converter factories and the HTTP binding filter.
		/// </summary>
		public virtual void Initialize()
		{
			BindingExtension.Register(new HTTPBinding.Factory());
			AddressExtension.Register(new HTTPAddress.Factory());
			Converter.Register(new HTTPConverter.Factory());
			BindingFilters.AddSupportedFilter(HTTPBinding.FILTER);
		}

		/// <summary>
		/// Called by the backplane loading once and before InitializationComplete.
		/// @param modmanBackplane backplane instance
		/// </summary>
		public virtual void Initialize(ModmanBackplane modmanBackplane)
		{
			// Set before registration so that EnsureLoaded sees it and does not register the
			// factories twice.
			ModuleInstance = this;
			Initialize();
		}

		/// <summary>
		/// Called by the backplane after all loaded modules are initialized.
		/// </summary>
		public virtual void InitializationComplete(ModmanBackplane mbp)
		{
		}

		/// <summary>
		/// called when the backplane is being destroyed.
		/// </summary>
		public virtual void Destroy(ModmanBackplane mbp)
		{
		}
	}
}
