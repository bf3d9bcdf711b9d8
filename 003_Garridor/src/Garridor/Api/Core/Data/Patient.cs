/*
 * Holds the patient record with its gender, plus enums for race and patient state. Gender starts
 * at 1, so a default 0 value matches no named member.
 */
using System;

namespace Garridor.Api.Core.Data
{
    public class Patient
    {
        public Guid Id { get; set; }
        public string IdNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime Birthdate { get; set; }
        public Gender Gender { get; set; }
    }

    public enum Gender
    {
        Male = 1,
        Female = 2,
    };

    public enum Race
    {
        U, C, M, N, O
    };

    public enum PatientState
    {
        None = 0,
        Active = 1,
        Inactive = 2,
    }
}
