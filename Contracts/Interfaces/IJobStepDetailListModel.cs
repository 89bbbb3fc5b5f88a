/*
 * Extends the step contract with a Guid Identifier marked ShallowClone(true).
 */
using System;
using Common.ContractTranslator;

namespace Contracts.Interfaces {
    public interface IJobStepDetailListModel : IJobStepDetail {
        [ShallowClone(true)]
        Guid Identifier { get; set; }
    }
}
