/*
 * Contract for signing a parameter with a PIN and a smart card, returning a result with data.
 */
using ESigner.Business.Dtos;
using ESigner.Business.Dtos.Signer;

namespace ESigner.ClientApp.SignEngine;

public interface ISignEngine
{
    FunctionResultWithData<CompleteSign> Sign(SignParameter parameter, string pinCode, SmartCardManager card);
}
