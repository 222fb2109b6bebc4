/*
 * Declares an empty public class with no fields or methods.
 */
using UnityEngine;

namespace EasyWebCamLib
{
    public class MyClass
    {

    }
}
