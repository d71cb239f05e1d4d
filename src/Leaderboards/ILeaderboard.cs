/*
 * Base for sign-in providers: platform classes implement the state and sign-in calls and report
 * changes through AuthenticationChanged.
 */
using System;

namespace Leaderboards
{
	public abstract class ILeaderboard : IDisposable
	{
		public abstract bool IsAuthenticated { get; }
		
		/// <summary>
		/// The empty initial handler lets RaiseAuthenticationChanged skip a null check.
		/// </summary>
		public event Action AuthenticationChanged = delegate { };

		public abstract void Dispose();

		public abstract void AuthenticateWithoutUI();

		public abstract void AuthenticateWithUI(Action onCompleted);

		public abstract void Logout();

		protected void RaiseAuthenticationChanged()
		{
			this.AuthenticationChanged();
		}
	}
}
