/*
 * Runs callbacks inside a database transaction. Wrap reuses the top active transaction, or starts
 * its own when none is active or createNew is set. Only a transaction that Wrap started is
 * committed, aborted on exception and disposed by it. Nested Wraps therefore share the outer
 * transaction, and its owner decides the outcome. With synchronize set, calls also serialize on a
 * single shared lock.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace AutoCAD.Extensions.DatabaseServices
{
	public static class TransactionHelper
	{
		private static readonly object isBusy = new object();

		/// <summary>
		/// Only the working database is tested. CallerMemberName fills methodName, so the message
		/// names the calling method.
		/// </summary>
		public static void Check([CallerMemberName] string? methodName = "")
		{
			if (HostApplicationServices.WorkingDatabase.TransactionManager.NumberOfActiveTransactions == 0)
				throw new InvalidOperationException($"{methodName} requires surrounding Transaction.");
		}

		public static void Wrap(Action<Transaction> todo, bool synchronize = false, bool openClose = false, bool createNew = false)
		{
			Wrap(HostApplicationServices.WorkingDatabase, todo, synchronize, openClose, createNew);
		}

		public static void Wrap(this Database db, Action<Transaction> todo, bool synchronize = false, bool openClose = false, bool createNew = false)
		{
			if (synchronize)
				Monitor.Enter(isBusy);

			bool newTransaction = createNew || db.TransactionManager.NumberOfActiveTransactions == 0;

			// openClose selects an open-close transaction instead of a regular one. It has no
			// effect when the top transaction is reused.
			Transaction currTa = newTransaction
						? openClose ? db.TransactionManager.StartOpenCloseTransaction() : db.TransactionManager.StartTransaction()
						: db.TransactionManager.TopTransaction;

			try
			{
				todo.Invoke(currTa);
				if (newTransaction)
					currTa.Commit();
			}
			catch (Exception)
			{
				// A transaction started here is aborted before the rethrow, discarding its
				// changes. A reused transaction is left to its owner, which receives the rethrown
				// exception.
				if (newTransaction)
					currTa.Abort();

				throw;
			}
			finally
			{
				if (newTransaction)
					currTa.Dispose();

				// The Exit call sits in finally so the lock is released even on an exception.
				// Monitor is reentrant, so nested synchronized calls on the same thread do not
				// block.
				if (synchronize)
					Monitor.Exit(isBusy);
			}
		}

		/// <summary>
		/// Opens the current space of the working database in the transaction.
		/// </summary>
		public static BlockTableRecord ToCurrentSpace(this Transaction ta, bool forWrite)
			=> (BlockTableRecord)ta.GetObject(HostApplicationServices.WorkingDatabase.CurrentSpaceId, forWrite ? OpenMode.ForWrite : OpenMode.ForRead);

		public static T Wrap<T>(Func<Transaction, T> todo, bool synchronize = false, bool openClose = false, bool createNew = false)
		{
			return Wrap(HostApplicationServices.WorkingDatabase, todo, synchronize, openClose, createNew);
		}

		public static T Wrap<T>(this Database db, Func<Transaction, T> todo, bool synchronize = false, bool openClose = false, bool createNew = false)
		{
			if (synchronize)
				Monitor.Enter(isBusy);

			bool newTransaction = createNew || db.TransactionManager.NumberOfActiveTransactions == 0;

			Transaction currTa = newTransaction
						? openClose ? db.TransactionManager.StartOpenCloseTransaction() : db.TransactionManager.StartTransaction()
						: db.TransactionManager.TopTransaction;

			try
			{
				// The result is returned only after Commit succeeds. If Commit itself throws,
				// control goes to the abort path instead.
				var res = todo.Invoke(currTa);
				if (newTransaction)
					currTa.Commit();

				return res;
			}
			catch (Exception)
			{
				if (newTransaction)
					currTa.Abort();

				throw;
			}
			finally
			{
				if (newTransaction)
					currTa.Dispose();

				if (synchronize)
					Monitor.Exit(isBusy);
			}
		}
	}
}
