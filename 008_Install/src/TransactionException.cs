/*
 * Exception tying an error to its Transaction; both constructors prefix the message with that
 * transaction's Name.
 */
using System;

namespace Install
{
    public class TransactionException : Exception
    {
        public Transaction Transaction { get; set; }
        /// <summary>
        /// Separates name and message with a newline, unlike the other overload's colon and space.
        /// </summary>
        public TransactionException(Transaction transaction, string message) :
            base("Transaction error for TXO " + transaction.Name + ":\n" + message)
        {
            Transaction = transaction;
        }
        public TransactionException(Transaction transaction, string message, Exception innerException) :
            base("Transaction error for TXO " + transaction.Name + ": " + message, innerException)
        {
            Transaction = transaction;
        }
    }
}
