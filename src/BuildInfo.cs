/*
 * Build metadata constants; BuildDate is constructed from a raw tick count.
 */
using System;

public class BuildInfo
{
	public static readonly DateTime BuildDate = new DateTime(636289775109668610L);
	
	public const int BuildNumber = 995;
	public const string BuildName = "google";
	public const bool Beta = false;
	public const string BuildComputer = "Builder's iMac";
}
