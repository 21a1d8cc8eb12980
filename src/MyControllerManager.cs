/*
 * Stores the last instance to run Awake in a static field, readable through Get.
 */
using UnityEngine;

public class MyControllerManager : MonoBehaviour {
	public static MyControllerManager s_instance;

	public static MyControllerManager Get
	{
		get { return s_instance; }
	}

	public void Awake()
	{
		s_instance = this;
		Init();
	}

	public void Init()
	{

	}
}
