/*
 * Starts each row's Loading animation half a second earlier per sibling index.
 */
using UnityEngine;

public class LoadingEntry : EntryModule
{
	public Animation animation;

	private void Start()
	{
		animation["Loading"].time = transform.GetSiblingIndex() * -0.5f;
	}
}
