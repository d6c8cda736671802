/*
 * At Start, fills the attached Text with Format, using the app version, a fixed build name and a
 * fixed build number.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Rebar.Sauron;

[RequireComponent(typeof(Text))]
public class VersionInfoTextField : MonoBehaviour
{
	[Tooltip("Parameters: version number, build name, build number")]
	public string Format = "Version {0} {1} (Build {2})";
	
	void Start()
	{
		GetComponent<Text>().text = string.Format(Format, Application.version, "google", 995);
	}
}
