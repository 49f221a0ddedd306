/*
 * Serializable result of a name check: validity, cleaned name, error text.
 */
using UnityEngine;

[System.Serializable]
public class NameValidationResult
{
    public bool IsValid;
    public string CleanName;
    public string ErrorMessage;
}
