using AspNetScopes.Framework;

namespace AspNetScopes.Framework
{
    /// <summary>
	/// Referencia o método que lida com os dados de um datasource, processando seus registros.
    /// Este método deve implementar assinatura compatível com <c>DataBindHandler</c>.
    /// </summary>
    /// <param name="args">Informações sobre o evento de Data Binding</param>
    public delegate void DataBindHandler(DataBindArgs args);

    /// <summary>
	/// Referencia o método que lida com uma determinada ação que acontece no scopo especificado
    /// Este método deve implementar assinatura compatível com <c>ActionHandler</c>.
    /// </summary>
    /// <param name="args">Informações sobre a ação executada</param>
    public delegate void ActionHandler(ActionArgs args);
}
