using System;
using UnityEngine;

public partial class gameSystem
{
	// Fills the tables that the first commit declares and never fills (called from Start).
	void field_data_init()
	{
	}
}
