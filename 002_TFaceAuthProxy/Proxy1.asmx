<%@ WebService Language="C#" CodeBehind="src/Proxy1.asmx.cs" Class="TFaceAuthProxy.Proxy" %>
