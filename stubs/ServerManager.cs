// Stand-in for the game's own server (Assets.Scripts.Shared.Socialization.ServerManager), which is not
// rebuilt: each report is logged and kept in Received.
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Shared.Socialization
{
	public static class ServerManager
	{
		public static readonly List<string> Received = new List<string>();

		public static void SendPurchaseEvent(string productId) => Receive("purchase " + productId);
		public static void TrackUserCoins(int coinsAdded) => Receive("coins " + coinsAdded);
		public static void ChangeBalance(int balance, int piggyBankBalance) => Receive("balance " + balance + " piggy bank " + piggyBankBalance);

		static void Receive(string report)
		{
			Received.Add(report);
			Debug.Log("server got " + report);
		}
	}
}
