/*
 * Empty component that types EntriesModule's entry template.
 */
using UnityEngine;

public class EntryModule : MonoBehaviour
{
}
