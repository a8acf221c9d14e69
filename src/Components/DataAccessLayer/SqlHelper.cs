/*
 * Runs SQL Server commands in two ways: ExecuteNonQuery opens, uses and disposes its own
 * connection for a single statement, while GetTranCommand1 returns a command already inside an
 * open transaction and leaves commit or rollback and closing the connection to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace com.midarex.elvavan.DataAccessLayer
{
	/// <summary>
	/// SQL Server 数据访问.
	/// </summary>
	public sealed class SqlHelper
	{
		private SqlHelper()
		{
		}

		/// <summary>
		/// 在自己的连接上执行一条语句, 返回影响的行数
		/// </summary>
		public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection cn = new SqlConnection(connectionString))
			{
				SqlCommand command = new SqlCommand(commandText, cn);
				command.CommandType = commandType;
				if (commandParameters != null) command.Parameters.AddRange(commandParameters);
				cn.Open();
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// 打开连接并开始事务, 返回其上的命令; 由调用者提交并关闭连接
		/// </summary>
		public static SqlCommand GetTranCommand1(string connectionString)
		{
			SqlConnection cn = new SqlConnection(connectionString);
			cn.Open();
			SqlCommand command = cn.CreateCommand();
			// The transaction has to be set on the command, because SqlClient will not run a
			// command without it on a connection that has a pending transaction.
			command.Transaction = cn.BeginTransaction();
			return command;
		}
	}
}
