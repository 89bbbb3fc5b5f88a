using System.Collections.Generic;

namespace Common.Validation
{
	/// <summary>
	/// Base class that gives validators access to an IRepository and a ready-made empty result.
	/// </summary>
	public abstract class RepositoryBaseValidator<T>
	{
		protected IRepository<T> Repository;

		protected RepositoryBaseValidator(IRepository<T> repository)
		{
			this.Repository = repository;
		}

		protected IEnumerable<IValidationResult> Empty()
		{
			return new List<ValidationResult>();
		}
	}
}
