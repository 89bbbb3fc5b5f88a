/*
 * Runs commands through handlers looked up in a service provider, which is fetched from a factory
 * on every access. The public Dispatch and DispatchAsync overloads raise dispatching events and
 * call the private _Dispatch methods. They then raise validation-error, dispatched or exception
 * events. The private methods either split a bulk command into sub-dispatches, or resolve one
 * handler with ResolveHandler and run it through ExecuteCommandHandler or its async counterpart.
 * Those validate first, invoke the handler by reflection only when no result is a hard error,
 * merge any validation the handler returns, and build the CommandResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Common.Events;
using Common.Collections;
using Common.Runtime;
using Common.Runtime.ExceptionServices;
using Common.Threading.Tasks;
using Common.Validation;
using Microsoft.Extensions.DependencyInjection;

namespace Common.Commands
{
	public class DependencyResolverCommandDispatcher : ICommandDispatcher
	{
		public class Configuration
		{
			public Configuration() { }

			/// <summary>
			/// Default for each new dispatcher's WrapExceptions, read once when the dispatcher is
			/// constructed; changing it later leaves existing dispatchers as they were.
			/// </summary>
			public static bool WrapExceptions { get; set; } = true;
		}

		/// <summary>
		/// Called on every ServiceProvider access, so handlers, validators and event dispatchers
		/// come from whatever provider it returns at that moment, possibly several times in one
		/// dispatch.
		/// </summary>
		private readonly Func<IServiceProvider> _serviceProviderFactory;

		/// <summary>
		/// Builds a dispatcher whose provider is fetched from the given factory on every use.
		/// </summary>
		public static DependencyResolverCommandDispatcher UsingResolver(Func<IServiceProvider> dependencyResolverFactory)
		{
			return new DependencyResolverCommandDispatcher(dependencyResolverFactory);
		}

		protected DependencyResolverCommandDispatcher(Func<IServiceProvider> serviceProviderFactory)
		{
			_serviceProviderFactory = serviceProviderFactory;
		}

		/// <summary>
		/// Wraps the fixed provider in a factory that always returns it.
		/// </summary>
		public DependencyResolverCommandDispatcher(IServiceProvider serviceProvider)
		{
			_serviceProviderFactory = () => serviceProvider;
		}

		/// <summary>
		/// Reads DependencyResolver.Current on each access rather than capturing it once, so later
		/// changes to it are seen.
		/// </summary>
		public DependencyResolverCommandDispatcher() : this(() => DependencyResolver.Current)
		{

		}

		/// <summary>
		/// When true, handler failures leave the private dispatch methods as a DispatchException
		/// with the unwrapped cause inside; when false the unwrapped exception is rethrown through
		/// Throw().
		/// </summary>
		public bool WrapExceptions { get; set; } = Configuration.WrapExceptions;

		private IServiceProvider ServiceProvider => _serviceProviderFactory();
		/// <summary>
		/// Resolved anew on each access; with none registered a NoOpValidationDispatcher stands in,
		/// so dispatch needs no validator registration.
		/// </summary>
		private IValidationDispatcher ValidationDispatcher => ServiceProvider.GetService<IValidationDispatcher>() ?? new NoOpValidationDispatcher();
		private IEventDispatcher EventDispatcher => ServiceProvider.GetService<IEventDispatcher>() ?? new NoOpEventDispatcher();

		#region Validation

		/// <summary>
		/// Combines sync validators' results with async validators' results, blocking on the async
		/// call; sync results come first here, whereas ValidateAsync puts async results first.
		/// </summary>
		private IList<IValidationResult> Validate(object command)
		{
			var validation = new List<IValidationResult>();
			validation.AddRange(ValidationDispatcher.Validate(command));
			validation.AddRange(AsyncHelper.RunSynchronously(() => ValidationDispatcher.ValidateAsync(command)));
			return validation;
		}

		private async Task<IList<IValidationResult>> ValidateAsync(object command)
		{
			var validation = new List<IValidationResult>();
			validation.AddRange(await ValidationDispatcher.ValidateAsync(command));
			validation.AddRange(ValidationDispatcher.Validate(command));
			return validation;
		}
		#endregion

		#region Execution

		/// <summary>
		/// Validates, then runs the handler only if validation allows, through the first handler
		/// interface its type implements, in the order sync two-argument, sync one-argument, async
		/// two-argument, async one-argument. type is narrowed to the matched interface so its
		/// generic arguments can later pick the response type.
		/// </summary>
		private object ExecuteCommandHandler(object handler, object command, bool customReturn, object defaultCustomReturn = null)
		{
			var type = handler.GetType();
			var validation = Validate(command);
			object response = null;

			// Execution is blocked by any result whose WarningOnly is false; warnings alone do not
			// block. Example: results {warning, warning} run the handler, while {warning, error}
			// skip it and yield a response holding both.
			var canExecute = !validation.AnyAndNotNull(x => !x.WarningOnly);
			var handled = false;

			if (type.IsAssignableToGenericType(typeof(ICommandHandler<,>)) && !handled)
			{
				type = type.GetTypeInfo().ImplementedInterfaces.First(x => x.IsAssignableToGenericType(typeof(ICommandHandler<,>)));
				if (canExecute)
				{
					// Execute is looked up by the command's runtime type and called by reflection,
					// so a handler exception arrives wrapped in TargetInvocationException, which
					// the dispatch methods unwrap.
					response = handler.GetType().GetRuntimeMethod("Execute", new[] { command.GetType() }).Invoke(handler, new[] { command });
					handled = true;
				}
			}

			if (type.IsAssignableToGenericType(typeof(ICommandHandler<>)) && !handled)
			{
				type = type.GetTypeInfo().ImplementedInterfaces.First(x => x.IsAssignableToGenericType(typeof(ICommandHandler<>)));
				if (canExecute)
				{
					response = handler.GetType().GetRuntimeMethod("Execute", new[] { command.GetType() }).Invoke(handler, new[] { command });
					handled = true;
				}
			}

			if (type.IsAssignableToGenericType(typeof(ICommandHandlerAsync<,>)) && !handled)
			{
				type = type.GetTypeInfo().ImplementedInterfaces.First(x => x.IsAssignableToGenericType(typeof(ICommandHandlerAsync<,>)));
				if (canExecute)
				{
					var task = (Task)handler.GetType().GetRuntimeMethod("ExecuteAsync", new[] { command.GetType() }).Invoke(handler, new[] { command });
					// Waits for the handler's task before its result is read.
					AsyncHelper.RunSynchronously(() => task);
					// The task's TResult is unknown at compile time, so Result is read by
					// reflection; the ?. leaves response null if the task type has no Result
					// property.
					response = task.GetType().GetProperty("Result")?.GetValue(task);
					handled = true;
				}
			}

			if (type.IsAssignableToGenericType(typeof(ICommandHandlerAsync<>)) && !handled)
			{
				type = type.GetTypeInfo().ImplementedInterfaces.First(x => x.IsAssignableToGenericType(typeof(ICommandHandlerAsync<>)));

				if (canExecute)
				{
					var task = (Task)handler.GetType().GetRuntimeMethod("ExecuteAsync", new[] { command.GetType() }).Invoke(handler, new[] { command });
					AsyncHelper.RunSynchronously(() => task);
					handled = true;
				}
			}

			// Throws only when validation allowed execution yet no handler interface ran; when
			// validation blocked execution the method returns normally with the validation
			// results.
			if (canExecute && !handled)
				throw new InvalidOperationException($"{type.FullName} is not a valid command handler");

			// A handler may report its own validation by returning an ICommandResponse or any
			// sequence of IValidationResult; these are appended after the pre-execution results.
			if (response is ICommandResponse it)
			{
				validation.AddRange(it.Validation);
			}
			else if (response is IEnumerable<IValidationResult> result)
			{
				validation.AddRange(result);
			}

			// Untyped dispatch keeps only validation; any value the handler returned is dropped.
			if (!customReturn)
			{
				return new CommandResponse(validation);
			}

			// The response type is defaultCustomReturn's runtime type when that is non-null,
			// otherwise the last generic argument of the matched interface. Example: a handler
			// implementing ICommandHandler<Foo, int> narrows type to that interface, so Last() is
			// int and the result is a CommandResponse<int>.
			var returnType = defaultCustomReturn?.GetType();
			if (returnType == null)
				returnType = type.GenericTypeArguments.Last();
			var commandResponseType = typeof(CommandResponse<>).MakeGenericType(returnType);

			// The CommandResponse<> constructor is chosen at run time from the value and the
			// validation list; a null handler result falls back to defaultCustomReturn.
			return Activator.CreateInstance(commandResponseType, response ?? defaultCustomReturn, validation);
		}

		/// <summary>
		/// Async counterpart of ExecuteCommandHandler, with the same validation gate, merging and
		/// response building. Async handler interfaces are tried before sync ones, and tasks are
		/// awaited rather than blocked on.
		/// </summary>
		private async Task<object> ExecuteCommandHandlerAsync(object handler, object command, bool customReturn, object defaultCustomReturn = null)
		{
			var type = handler.GetType();
			var validation = await ValidateAsync(command);
			object response = null;

			var canExecute = !validation.AnyAndNotNull(x => !x.WarningOnly);
			var handled = false;

			if (type.IsAssignableToGenericType(typeof(ICommandHandlerAsync<,>)) && !handled)
			{
				type = type.GetTypeInfo().ImplementedInterfaces.First(x => x.IsAssignableToGenericType(typeof(ICommandHandlerAsync<,>)));
				if (canExecute)
				{
					var task = (Task)handler.GetType().GetRuntimeMethod("ExecuteAsync", new[] { command.GetType() }).Invoke(handler, new[] { command });
					// Awaiting rethrows a faulted task's own exception, not a
					// TargetInvocationException; only throws raised synchronously inside Invoke
					// are wrapped.
					await task.ConfigureAwait(false);
					response = task.GetType().GetProperty("Result")?.GetValue(task);
					handled = true;
				}
			}

			if (type.IsAssignableToGenericType(typeof(ICommandHandlerAsync<>)) && !handled)
			{
				type = type.GetTypeInfo().ImplementedInterfaces.First(x => x.IsAssignableToGenericType(typeof(ICommandHandlerAsync<>)));

				if (canExecute)
				{
					var task = (Task)handler.GetType().GetRuntimeMethod("ExecuteAsync", new[] { command.GetType() }).Invoke(handler, new[] { command });
					await task.ConfigureAwait(false);
					handled = true;
				}
			}

			if (type.IsAssignableToGenericType(typeof(ICommandHandler<,>)) && !handled)
			{
				type = type.GetTypeInfo().ImplementedInterfaces.First(x => x.IsAssignableToGenericType(typeof(ICommandHandler<,>)));
				if (canExecute)
				{
					response = handler.GetType().GetRuntimeMethod("Execute", new[] { command.GetType() }).Invoke(handler, new[] { command });
					handled = true;
				}
			}

			if (type.IsAssignableToGenericType(typeof(ICommandHandler<>)) && !handled)
			{
				type = type.GetTypeInfo().ImplementedInterfaces.First(x => x.IsAssignableToGenericType(typeof(ICommandHandler<>)));
				if (canExecute)
				{
					response = handler.GetType().GetRuntimeMethod("Execute", new[] { command.GetType() }).Invoke(handler, new[] { command });
					handled = true;
				}
			}

			if (canExecute && !handled)
				throw new InvalidOperationException($"{type.FullName} is not a valid command handler");

			if (response is ICommandResponse it)
			{
				validation.AddRange(it.Validation);
			}
			else if (response is IEnumerable<IValidationResult> result)
			{
				validation.AddRange(result);
			}

			if (!customReturn)
			{
				return new CommandResponse(validation);
			}

			var returnType = defaultCustomReturn?.GetType();
			if (returnType == null)
				returnType = type.GenericTypeArguments.Last();
			var commandResponseType = typeof(CommandResponse<>).MakeGenericType(returnType);

			return Activator.CreateInstance(commandResponseType, response ?? defaultCustomReturn, validation);
		}

		#endregion

		#region Dispatch
		/// <summary>
		/// For a bulk command each sub-command goes through the public Dispatch, so each raises its
		/// own events; only their validation is kept, and a sub-command failure propagates and ends
		/// the loop.
		/// </summary>
		private ICommandResponse _Dispatch(object command)
		{
			List<IValidationResult> validations = new List<IValidationResult>();
			if (command is IBulkCommand context)
			{
				foreach (var subContext in context.GetCommands())
				{
					var result = Dispatch(subContext);
					validations.AddRange(result.Validation);
				}
			}
			else
			{
				// Resolved outside the try, so a missing handler's InvalidOperationException is
				// not wrapped in DispatchException, though the public Dispatch still raises
				// exception events for it.
				var commandHandler = ResolveHandler(false, command.GetType());

				try
				{
					object response = ExecuteCommandHandler(commandHandler, command, false);
					return (ICommandResponse)response;
				}
				catch (Exception ex)
				{
					var exception = ex;
					// Unwrapping the reflection wrapper makes the reported or rethrown exception
					// the handler's own.
					if (exception is TargetInvocationException && exception.InnerException != null)
						exception = ex.InnerException;
					if (WrapExceptions)
					{
						throw new DispatchException($"Failed to dispatch {command.GetType()} with {commandHandler.GetType()}", command, exception);
					}
					exception.Throw();
				}
			}
			// Bulk result carrying only the sub-commands' collected validation.
			return new CommandResponse(validations);
		}

		private ICommandResponse<TResponse> _Dispatch<TResponse>(object command)
		{
			List<IValidationResult> validations = new List<IValidationResult>();
			if (command is IBulkCommand context)
			{
				foreach (var subContext in context.GetCommands())
				{
					// Sub-commands are dispatched with the same TResponse but their values are
					// discarded; the bulk response carries default(TResponse).
					var result = Dispatch<object, TResponse>(subContext);
					validations.AddRange(result.Validation);
				}
			}
			else
			{
				var commandHandler = ResolveHandler(false, command.GetType(), typeof(TResponse));

				try
				{
					// No defaultCustomReturn is passed, so the response type always comes from the
					// matched handler interface.
					object response = ExecuteCommandHandler(commandHandler, command, true);
					return (ICommandResponse<TResponse>)response;
				}
				catch (Exception ex)
				{
					var exception = ex;
					if (exception is TargetInvocationException && exception.InnerException != null)
						exception = ex.InnerException;
					if (WrapExceptions)
					{
						throw new DispatchException($"Failed to dispatch {command.GetType()} with {commandHandler.GetType()}", command, exception);
					}
					exception.Throw();
				}
			}
			return new CommandResponse<TResponse>(default(TResponse), validations);
		}

		/// <summary>
		/// Tries the preferred family (async or sync) before the other; the first non-null
		/// GetService result wins. With a response type only the two two-argument interfaces for it
		/// are tried, so a typed dispatch never finds a one-argument handler. Without one, sync
		/// dispatch of Foo tries ICommandHandler&lt;Foo, ICommandResponse&gt;,
		/// ICommandHandler&lt;Foo, CommandResponse&gt;, the same two async forms, then
		/// ICommandHandler&lt;Foo&gt;, then ICommandHandlerAsync&lt;Foo&gt;.
		/// </summary>
		private object ResolveHandler(bool async, Type commandType, Type responseType = null)
		{
			object commandHandler = null;
			var asyncType = typeof(ICommandHandlerAsync<,>);
			var syncType = typeof(ICommandHandler<,>);
			var asyncCustomType = typeof(ICommandHandlerAsync<>);
			var syncCustomType = typeof(ICommandHandler<>);

			var typeA = async ? asyncType : syncType;
			var typeB = async ? syncType : asyncType;
			var typeC = async ? asyncCustomType : syncCustomType;
			var typeD = async ? syncCustomType : asyncCustomType;

			if (responseType != null)
			{
				commandHandler = ServiceProvider.GetService(typeA.MakeGenericType(commandType, responseType));
				if (commandHandler == null) commandHandler = ServiceProvider.GetService(typeB.MakeGenericType(commandType, responseType));
			}
			else
			{
				commandHandler = ServiceProvider.GetService(typeA.MakeGenericType(commandType, typeof(ICommandResponse)));
				if (commandHandler == null) commandHandler = ServiceProvider.GetService(typeA.MakeGenericType(commandType, typeof(CommandResponse)));
				if (commandHandler == null) commandHandler = ServiceProvider.GetService(typeB.MakeGenericType(commandType, typeof(ICommandResponse)));
				if (commandHandler == null) commandHandler = ServiceProvider.GetService(typeB.MakeGenericType(commandType, typeof(CommandResponse)));
				if (commandHandler == null) commandHandler = ServiceProvider.GetService(typeC.MakeGenericType(commandType));
				if (commandHandler == null) commandHandler = ServiceProvider.GetService(typeD.MakeGenericType(commandType));
			}

			// Reached when every lookup returned null.
			if (commandHandler == null) throw new InvalidOperationException($"No ICommandHandlerAsync or ICommandHandler found for {commandType}");

			return commandHandler;
		}

		/// <summary>
		/// As on the other dispatch paths, a bulk command is split and each sub-command dispatched.
		/// </summary>
		private async Task<ICommandResponse<TResponse>> _DispatchAsync<TResponse>(object command)
		{
			List<IValidationResult> validations = new List<IValidationResult>();
			if (command is IBulkCommand context)
			{
				foreach (var subContext in context.GetCommands())
					validations.AddRange((await DispatchAsync<object, TResponse>(subContext)).Validation);
				// Bulk commands return early with only the sub-commands' validation and
				// default(TResponse).
				return new CommandResponse<TResponse>(default(TResponse), validations);
			}
			var commandHandler = ResolveHandler(true, command.GetType(), typeof(TResponse));

			try
			{
				// Unlike the sync typed path, default(TResponse) is passed. For int it is a boxed
				// 0, so the response type is Int32 and a null handler result becomes
				// CommandResponse<int>(0, validation); for reference types it is null and the
				// interface argument decides.
				object response = await ExecuteCommandHandlerAsync(commandHandler, command, true, default(TResponse));
				return (ICommandResponse<TResponse>)response;
			}
			catch (Exception ex)
			{
				var exception = ex;
				if (exception is TargetInvocationException && exception.InnerException != null)
					exception = ex.InnerException;
				if (WrapExceptions)
				{
					throw new DispatchException($"Failed to dispatch {command.GetType()} with {commandHandler.GetType()}", command, exception);
				}
				exception.Throw();
			}
			return new CommandResponse<TResponse>(default(TResponse), validations);
		}

		private async Task<ICommandResponse> _DispatchAsync(object command)
		{
			List<IValidationResult> validations = new List<IValidationResult>();
			if (command is IBulkCommand context)
			{
				foreach (var subContext in context.GetCommands())
				{
					// DispatchAsync<object> is the untyped public overload, so each sub-command
					// raises its own events.
					var result = await DispatchAsync<object>(subContext);
					validations.AddRange(result.Validation);
				}
			}
			else
			{
				var commandHandler = ResolveHandler(true, command.GetType());

				try
				{
					object response = await ExecuteCommandHandlerAsync(commandHandler, command, false);
					return (ICommandResponse)response;
				}
				catch (Exception ex)
				{
					var exception = ex;
					if (exception is TargetInvocationException && exception.InnerException != null)
						exception = ex.InnerException;
					if (WrapExceptions)
					{
						throw new DispatchException($"Failed to dispatch {command.GetType()} with {commandHandler.GetType()}", command, exception);
					}
					exception.Throw();
				}
			}
			return new CommandResponse(validations);
		}

		/// <summary>
		/// Synchronous untyped entry point: raises a dispatching event closed over the command's
		/// runtime type and then a plain one, dispatches, then raises either validation-error or
		/// dispatched events.
		/// </summary>
		public ICommandResponse Dispatch<T>(T command)
		{
			ICommandResponse response = null;
			var commandType = command.GetType();

			try
			{
				// These RaiseEventAsync tasks are waited for, so their faults are seen here and their
				// handlers have finished before dispatch begins.
				AsyncHelper.RunSynchronously(() => EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandDispatching<>), new[] { commandType }, new object[] { command })));
				AsyncHelper.RunSynchronously(() => EventDispatcher.RaiseEventAsync(new CommandDispatching
				{
					Command = command
				}));

				response = _Dispatch(command);
			}
			catch (Exception exception)
			{
				// Failures from the dispatching events, handler resolution or execution raise
				// exception events first; the bare throw then rethrows the original exception with
				// its stack.
				EventDispatcher.RaiseEvent(GenericObjectFactory.Create(typeof(CommandException<>), new[] { commandType }, new object[] { command, exception }));
				EventDispatcher.RaiseEvent(new CommandException
				{
					Command = command,
					Exception = exception
				});

				throw;
			}

			// Any validation result, warnings included, counts here: a handler that ran but
			// reported only warnings yields CommandValidationError events and no CommandDispatched
			// events.
			if (response.Validation.Any())
			{
				EventDispatcher.RaiseEvent(GenericObjectFactory.Create(typeof(CommandValidationError<>), new[] { commandType }, new object[] { command, response.Validation }));
				EventDispatcher.RaiseEvent(new CommandValidationError
				{
					Command = command,
					Results = response.Validation
				});
			}
			else
			{
				AsyncHelper.RunSynchronously(() => EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandDispatched<>), new[] { commandType }, new object[] { command })));
				// The two-argument dispatched event is closed over ICommandResponse, not the
				// response's runtime type.
				AsyncHelper.RunSynchronously(() => EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandDispatched<,>), new[] { commandType, typeof(ICommandResponse) }, new object[] { command, response })));
				AsyncHelper.RunSynchronously(() => EventDispatcher.RaiseEventAsync(new CommandDispatched
				{
					Command = command,
					Result = response
				}));
			}


			return response;
		}

		/// <summary>
		/// Same event sequence as Dispatch&lt;T&gt;, with every event raise awaited.
		/// </summary>
		public async Task<ICommandResponse> DispatchAsync<T>(T command)
		{
			ICommandResponse response = null;
			var commandType = command.GetType();

			try
			{
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandDispatching<>), new[] { commandType }, new object[] { command }));
				await EventDispatcher.RaiseEventAsync(new CommandDispatching
				{
					Command = command
				});

				response = await _DispatchAsync(command);
			}
			catch (Exception exception)
			{
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandException<>), new[] { commandType }, new object[] { command, exception }));
				await EventDispatcher.RaiseEventAsync(new CommandException
				{
					Command = command,
					Exception = exception
				});

				throw;
			}

			if (response.Validation.Any())
			{
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandValidationError<>), new[] { commandType }, new object[] { command, response.Validation }));
				await EventDispatcher.RaiseEventAsync(new CommandValidationError
				{
					Command = command,
					Results = response.Validation
				});
			}
			else
			{
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandDispatched<>), new[] { commandType }, new object[] { command }));
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandDispatched<,>), new[] { commandType, typeof(ICommandResponse) }, new object[] { command, response }));
				await EventDispatcher.RaiseEventAsync(new CommandDispatched
				{
					Command = command,
					Result = response
				});

			}

			return response;
		}

		/// <summary>
		/// Typed synchronous entry point; same flow as Dispatch&lt;T&gt; but through
		/// _Dispatch&lt;TResponse&gt;.
		/// </summary>
		public ICommandResponse<TResponse> Dispatch<T, TResponse>(T command)
		{
			ICommandResponse<TResponse> response = null;
			var commandType = command.GetType();

			try
			{

				// Unlike the untyped Dispatch, events here go through RaiseEvent, not RaiseEventAsync.
				EventDispatcher.RaiseEvent(GenericObjectFactory.Create(typeof(CommandDispatching<>), new[] { commandType }, new object[] { command }));
				EventDispatcher.RaiseEvent(new CommandDispatching
				{
					Command = command
				});

				response = _Dispatch<TResponse>(command);
			}
			catch (Exception exception)
			{
				EventDispatcher.RaiseEvent(GenericObjectFactory.Create(typeof(CommandException<>), new[] { commandType }, new object[] { command, exception }));
				EventDispatcher.RaiseEvent(new CommandException
				{
					Command = command,
					Exception = exception
				});

				throw;
			}

			if (response.Validation.Any())
			{
				EventDispatcher.RaiseEvent(GenericObjectFactory.Create(typeof(CommandValidationError<>), new[] { commandType }, new object[] { command, response.Validation }));
				EventDispatcher.RaiseEvent(new CommandValidationError
				{
					Command = command,
					Results = response.Validation
				});
			}
			else
			{
				EventDispatcher.RaiseEvent(GenericObjectFactory.Create(typeof(CommandDispatched<>), new[] { commandType }, new object[] { command }));
				// Closed over ICommandResponse<TResponse>, so subscribers of the typed dispatched
				// event match on the declared response type.
				EventDispatcher.RaiseEvent(GenericObjectFactory.Create(typeof(CommandDispatched<,>), new[] { commandType, typeof(ICommandResponse<TResponse>) }, new object[] { command, response }));
				EventDispatcher.RaiseEvent(new CommandDispatched
				{
					Command = command,
					Result = response
				});
			}

			return response;
		}

		/// <summary>
		/// Typed async entry point; every event raise is awaited, and dispatch goes through
		/// _DispatchAsync&lt;TResponse&gt;, which supplies default(TResponse) as the fallback
		/// value.
		/// </summary>
		public async Task<ICommandResponse<TResponse>> DispatchAsync<T, TResponse>(T command)
		{
			ICommandResponse<TResponse> response = null;
			var commandType = command.GetType();

			try
			{
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandDispatching<>), new[] { commandType }, new object[] { command }));
				await EventDispatcher.RaiseEventAsync(new CommandDispatching
				{
					Command = command
				});

				response = await _DispatchAsync<TResponse>(command);
			}
			catch (Exception exception)
			{
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandException<>), new[] { commandType }, new object[] { command, exception }));
				await EventDispatcher.RaiseEventAsync(new CommandException
				{
					Command = command,
					Exception = exception
				});

				throw;
			}

			if (response.Validation.Any())
			{
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandValidationError<>), new[] { commandType }, new object[] { command, response.Validation }));
				await EventDispatcher.RaiseEventAsync(new CommandValidationError
				{
					Command = command,
					Results = response.Validation
				});

			}
			else
			{
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandDispatched<>), new[] { commandType }, new object[] { command }));
				await EventDispatcher.RaiseEventAsync(GenericObjectFactory.Create(typeof(CommandDispatched<,>), new[] { commandType, typeof(ICommandResponse<TResponse>) }, new object[] { command, response }));
				await EventDispatcher.RaiseEventAsync(new CommandDispatched
				{
					Command = command,
					Result = response
				});

			}

			return response;
		}
		#endregion
	}
}
