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

	public void OnRealTimeMessageReceived(bool isReliable, string senderId, byte[] data) {
	}
}
