/*
 * Shape of a tracker question: name, ordering number, title and text, answer choices, an extra
 * text, an extra number, and a type string.
 */
using System;
using System.Collections.Generic;

namespace eDoctor.Common.Tracker.Questiontypes
{
    public interface IQuestion
    {
        String Name { get; set; }
        int Order { get; set; }
        String Title { get; set; }
        String QuestionText { get; set; }
        List<String> Choices { get; set; }
        String ExtraText { get; set; }
        int ExtraNumber { get; set; }
        string QuestionType { get; set; }
    }
}
