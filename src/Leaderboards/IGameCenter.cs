/*
 * Extends the leaderboard base with the local player's identity, whether a login view is
 * available, and a request for an identity verification signature. The signature's result arrives
 * later through the IdentityVerificationSignatureGeneratedIos event, not as a return value.
 */
namespace Leaderboards
{
	public abstract class IGameCenter : ILeaderboard
	{
		public delegate void IdentityVerificationSignatureGeneratedCallbackIos(bool success, string publicKeyUrl, string signatureBase64, string saltBase64, ulong timestamp);

        public abstract string LocalPlayerId { get; }

       	public abstract string LocalPlayerDisplayName { get; }

       	public abstract string LocalPlayerAlias { get; }

       	public abstract bool HasLoginView { get; }

        public abstract void GenerateIdentityVerificationSignature();
	
		/// <summary>
		/// Starts with an empty handler, so raising it needs no null check. On failure, the URL,
		/// signature and salt may be null or empty and the timestamp 0.
		/// </summary>
		public event IdentityVerificationSignatureGeneratedCallbackIos IdentityVerificationSignatureGeneratedIos = delegate { };
	
		protected void RaiseIdentityVerificationSignatureGeneratedIos(bool success,
															   string publicKeyUrl,
                                                               string signatureBase64,
                                                               string saltBase64,
                                                               ulong timestamp)
		{
			IdentityVerificationSignatureGeneratedIos(success, publicKeyUrl, signatureBase64, saltBase64, timestamp);
		}
	}
}
