using UnityEngine;
using System;
// a sample game implementation of the RealTimeCommunicator.cs
public class RealTimePong : RealTimeCommunicator {

	public RealTimePong() {
	}

	/// <summary>
	/// Passes the control bytes to Send unchanged.
	/// </summary>
	public void SendControls(byte[] controls){

		System.Console.Write("sending");
		Send(controls);
	}

	/// <summary>
	/// A packet is "tick;action", the opponent's action for that tick.
	/// </summary>
	public override void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data) {
		string[] packet = System.Text.Encoding.UTF8.GetString(data).Split(new char[] {';'}, 2);
		Controller.SetNetworkAction(int.Parse(packet[0]), packet[1]);
	}
}
