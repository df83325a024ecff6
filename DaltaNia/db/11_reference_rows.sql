-- Reference rows the code looks up by articul: statuses (StatusModel.GetByArticul and the articul
-- comparisons in the models), pay types (PayTypeArticul comparisons), constants (ConstantsModel.GetByArticul),
-- and one plain trace per trace scope for the screens' trace lists. Colors are System.Drawing color names.

INSERT INTO Status (Scope, Articul, Name, IsActive, IsTrace, Color) VALUES
  ('Request', 'create', 'Создана', 1, 0, 'White'),
  ('Request', 'execute', 'В работе', 1, 0, 'LightGreen'),
  ('Request', 'close', 'Закрыта', 0, 0, 'LightGray'),
  ('Request', 'closed', 'Закрыта (архив)', 0, 0, 'LightGray'),
  ('Request', 'trace', 'Трэйс', 1, 1, 'Red'),
  ('Request', 'closewithtrace', 'Закрыта с трэйсом', 0, 1, 'LightPink'),
  ('Bill', 'received', 'Принята на склад', 1, 0, 'White'),
  ('Bill', 'fence', 'Забор', 1, 0, 'LightYellow'),
  ('Bill', 'consolidation', 'В консолидации', 1, 0, 'LightBlue'),
  ('Bill', 'transit', 'В пути', 1, 0, 'LightSkyBlue'),
  ('Bill', 'transitcomplete', 'Прибыла в место назначения', 1, 0, 'LightGreen'),
  ('Bill', 'delivery', 'Доставка', 1, 0, 'Yellow'),
  ('Bill', 'deliverycomplete', 'Доставлена', 0, 0, 'LightGray'),
  ('Bill', 'deliverydelay', 'Задержка доставки', 1, 0, 'Orange'),
  ('Bill', 'deliveryexpired', 'Просрочка доставки', 1, 0, 'OrangeRed'),
  ('Bill', 'trace', 'Трэйс', 1, 1, 'Red'),
  ('Bill', 'closewithtrace', 'Закрыта с трэйсом', 0, 1, 'LightPink'),
  ('Consolidation', 'create', 'Создана', 1, 0, 'White'),
  ('Consolidation', 'selectroute', 'Назначен перевозчик', 1, 0, 'LightYellow'),
  ('Consolidation', 'transit', 'В пути', 1, 0, 'LightSkyBlue'),
  ('Consolidation', 'closed', 'Закрыта', 0, 0, 'LightGray'),
  ('Consolidation', 'trace', 'Трэйс', 1, 1, 'Red'),
  ('Consolidation', 'closewithtrace', 'Закрыта с трэйсом', 0, 1, 'LightPink'),
  ('Invoice', 'create', 'Создан', 1, 0, 'White'),
  ('Invoice', 'accepttoexecution', 'Принят к исполнению', 1, 0, 'LightGreen'),
  ('Invoice', 'trace', 'Трэйс', 1, 1, 'Red'),
  ('Invoice', 'closewithtrace', 'Закрыт с трэйсом', 0, 1, 'LightPink'),
  ('AgentInvoice', 'create', 'Создан', 1, 0, 'White'),
  ('AgentInvoice', 'accepttoexecution', 'Принят к исполнению', 1, 0, 'LightGreen'),
  ('AgentInvoice', 'trace', 'Трэйс', 1, 1, 'Red'),
  ('AgentInvoice', 'closewithtrace', 'Закрыт с трэйсом', 0, 1, 'LightPink');

INSERT INTO PayType (Name, Articul, IsDefault) VALUES
  ('Оплата отправителем', 'PayBySender', 1),
  ('Оплата получателем', 'PayByReciver', 0);

-- Articul text as ConstantsManager.GetArticulStr writes it (enum name for the ones without a case).
INSERT INTO Constants (Articul, Value, Scope, ObjectID) VALUES
  ('volumeweightdenominator', '5000', 'Base', NULL),
  ('defaultdeclaredvalue', '0', 'Base', NULL),
  ('maxbilldeliverydelaystatustime', '48', 'Base', NULL),
  ('maxrequestfencetime', '0', 'Base', NULL),
  ('DefaultDeliveryTimesServiceID', '0', 'Base', NULL),
  ('CourierIDToBillDeliveryCompleteForce', '0', 'Base', NULL),
  ('MoscowRegionID', '0', 'Base', NULL),
  ('MoscowOblID', '0', 'Base', NULL),
  ('DefaultCountryID', '0', 'Base', NULL),
  ('CommonLocalZone', '0', 'Base', NULL),
  ('DefaultRegionID', '0', 'Base', NULL),
  ('TransportationServiceTaskTypeID', '0', 'Base', NULL),
  ('DensityConstant', '0', 'Base', NULL);

INSERT INTO Trace (Scope, Name, Description, IsActive) VALUES
  ('Request', 'Прочее', NULL, 1),
  ('Bill', 'Прочее', NULL, 1),
  ('Consolidation', 'Прочее', NULL, 1),
  ('Invoice', 'Прочее', NULL, 1),
  ('AgentInvoice', 'Прочее', NULL, 1),
  ('HIDDEN_TRACES', 'Прочее', NULL, 1);
