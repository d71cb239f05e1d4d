/*
 * Declares a validator that takes an Android store purchase and reports two boolean results
 * through a callback.
 */
namespace Billing
{
	using System;
	using UnityEngine;
	using Newtonsoft.Json;

	public interface IAndroidStoreValidator
	{
		void AddNewTransaction(string transactionId,
							   string product,
							   string token,
							   string payload,
							   string originalJson,
							   string signature,
							   Action<bool, bool> callback);
	}
}
