/*
 * Tags a serialized field with an enum Type that Unity property drawer code can read from this
 * attribute.
 */
using System;
using UnityEngine;

public class EnumDictAttribute : PropertyAttribute {
    public Type enumType;

    public EnumDictAttribute(Type enumType) {
        this.enumType = enumType;
    }
}
