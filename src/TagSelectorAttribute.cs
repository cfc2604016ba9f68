/*
 * Declares an empty property attribute with no fields or logic.
 */
using System.Security.Cryptography;
using UnityEngine;

public class TagSelectorAttribute : PropertyAttribute
{

}
