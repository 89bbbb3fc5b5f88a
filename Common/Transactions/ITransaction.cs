/*
 * A disposable transaction that is finished by calling Complete or CompleteAsync.
 */
using System;
using System.Threading.Tasks;

namespace Common.Transactions
{
	public interface ITransaction : IDisposable
	{
		void Complete();
		Task CompleteAsync();
	}
}
