// Stand-in for the F.O.X ad-tracking SDK (FoxPlugin): conversions, sessions, LTV points and
// purchase events are written to the log instead of being sent. Parameters added with addParameter
// go with the next LTV point or event, as the SDK sends them.
using System.Collections.Generic;
using UnityEngine;

public static class FoxPlugin
{
	static readonly List<string> parameters = new List<string>();

	public static void sendConversion(string returnUrl)
	{
		Debug.Log("FoxPlugin: conversion, return to " + returnUrl);
	}

	public static void sendStartSession()
	{
		Debug.Log("FoxPlugin: session start");
	}

	public static void addParameter(string name, string value)
	{
		parameters.Add(name + "=" + value);
	}

	public static void sendLtv(int ltvId, string buid)
	{
		Send("LTV " + ltvId + " for " + buid);
	}

	public static void sendEventPurchase(string eventName, string action, string label, string orderId, string sku,
		string itemName, double price, int quantity, string currency)
	{
		Send(string.Format("purchase event {0}: {1} x{2}, {3} {4}", eventName, itemName, quantity, price, currency));
	}

	static void Send(string what)
	{
		Debug.Log("FoxPlugin: " + what + (parameters.Count == 0 ? string.Empty : " [" + string.Join("&", parameters) + "]"));
		parameters.Clear();
	}
}
