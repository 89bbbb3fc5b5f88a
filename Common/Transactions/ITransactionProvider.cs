/*
 * Starts a new transaction and hands the caller an ITransaction.
 */
namespace Common.Transactions
{
	public interface ITransactionProvider
	{
		ITransaction BeginTransaction();
	}
}
