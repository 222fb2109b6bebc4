/*
 * Declares no members; all behavior is inherited from FilterOptionBase.
 */
using UI.Filter;
using UnityEngine;

public class MyAppointmentsFilter : FilterOptionBase
{

}
