/*
 * Finds validators through dependency injection and runs them by reflection. Every validator
 * registered for the object's run-time type, plus every validator for object, is invoked in turn.
 * Their results are merged into one list. The provider is fetched from the factory each time it is
 * used, so a factory that changes what it returns affects later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace Common.Validation
{
	public class DependencyResolverValidationDispatcher : IValidationDispatcher
	{
		private readonly Func<IServiceProvider> _serviceProviderFactory;
		private IValidatorAsync<object> _validatorAsyncTemplate;
		private IValidator<object> _validatorTemplate;

		/// <summary>
		/// Builds a dispatcher that reads the provider from the factory on each call, not once.
		/// </summary>
		public static DependencyResolverValidationDispatcher UsingResolver( Func<IServiceProvider> serviceProviderFactory, bool wrapExceptions = true )
		{
			return new DependencyResolverValidationDispatcher( serviceProviderFactory );
		}

		protected DependencyResolverValidationDispatcher( Func<IServiceProvider> serviceProviderFactory )
		{
			this._serviceProviderFactory = serviceProviderFactory;
		}

		public DependencyResolverValidationDispatcher( IServiceProvider serviceProvider ) : this(() => serviceProvider) { }
		public DependencyResolverValidationDispatcher() : this(() => DependencyResolver.Current ) { }

		private IServiceProvider ServiceProvider => _serviceProviderFactory();

		public async Task<IEnumerable<IValidationResult>> ValidateAsync( object obj )
		{
			// Uses the object's run-time type, not its declared type, so validators for the
			// concrete class are found. A null object throws here.
			var aType = typeof( IValidatorAsync<> ).MakeGenericType( obj.GetType() );
			var aInterfaces = ServiceProvider.GetServices( aType );
		  // Union removes an instance that was resolved under both service types, so it runs only
		  // once.
		  aInterfaces = aInterfaces.Union( ServiceProvider.GetServices( typeof( IValidatorAsync<object> ) ) );
			var results = new List<IValidationResult>();
			if ( aInterfaces.Any() )
			{
				foreach ( var aInstance in aInterfaces )
				{
					// The method is found by reflection because the validator's generic type is
					// known only at run time. An exception thrown synchronously inside it arrives
					// wrapped in TargetInvocationException.
					var result = aInstance.GetType().GetRuntimeMethod( "ValidateAsync", new Type[] { obj.GetType() } ).Invoke( aInstance, new[] { obj } );
					if ( result != null )
					{
						// The validators are awaited one after another, and their results keep the
						// resolution order.
						var res = await (Task<IEnumerable<IValidationResult>>) result;
						if ( res != null )
						{
							results.AddRange( res );
						}
					}
				}
			}
		  return results;
		}

		public IEnumerable<IValidationResult> Validate( object obj )
		{
		  var aType = typeof( IValidator<> ).MakeGenericType( obj.GetType() );
		  var aInterfaces = ServiceProvider.GetServices( aType );
		  aInterfaces = aInterfaces.Union( ServiceProvider.GetServices( typeof( IValidator<object> ) ) );
			var results = new List<IValidationResult>();
			if ( aInterfaces.Any() )
			{
				foreach ( var aInstance in aInterfaces )
				{
					var result = aInstance.GetType().GetRuntimeMethod( "Validate", new Type[] { obj.GetType() } ).Invoke( aInstance, new[] { obj } );
					if ( result != null )
					{
						results.AddRange( (IEnumerable<IValidationResult>) result );
					}
				}
			}
		  return results;
		}

	}
}
